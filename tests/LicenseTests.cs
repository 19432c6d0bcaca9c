using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Caldaria.Toolcaz.UTILS;
using Microsoft.Win32;
using Xunit;

namespace Toolcaz.Tests
{
    /// <summary>The licence gate and the metrics counters, in the tests' throwaway registry.</summary>
    public class LicenseTests
    {
        // Runs ToolcazIsLogin, closing any form it opens; tells whether one was opened.
        static bool IsLogin(out bool formShown)
        {
            bool shown = false;
            EventHandler close = (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { shown = true; f.Close(); } };
            Application.Idle += close;
            try { return ClassLicenseToolcaz.ToolcazIsLogin(); }
            finally { Application.Idle -= close; formShown = shown; }
        }

        [Fact]
        public void GateOpensLoginAndRefusesWithoutSession()
        {
            TestHost.NoSession();
            Assert.False(IsLogin(out bool shown));
            Assert.True(shown);
            Assert.False(ClassLicenseToolcaz.ToolcazAccountIsFree());
            Assert.False(ClassLicenseToolcaz.ToolcazAccountIsPremium());
        }

        [Fact]
        public void GateLetsThroughOnlyThisMachinesSessionAndPremiumUntilItsDate()
        {
            TestHost.Session();
            Assert.True(IsLogin(out bool shown));
            Assert.False(shown);
            Assert.True(ClassLicenseToolcaz.ToolcazAccountIsFree());
            Assert.True(ClassLicenseToolcaz.ToolcazAccountIsPremium());

            ClassLicenseToolcaz.SetKeyRegistryWin("iuDatelicense", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            Assert.True(ClassLicenseToolcaz.ToolcazAccountIsFree());
            Assert.False(ClassLicenseToolcaz.ToolcazAccountIsPremium());

            TestHost.Session(premium: false);
            Assert.False(ClassLicenseToolcaz.ToolcazAccountIsPremium());

            ClassLicenseToolcaz.SetKeyRegistryWin("iuGuid", new string('0', 40));   // a session stored on another PC
            Assert.False(ClassLicenseToolcaz.ToolcazAccountIsFree());
            TestHost.NoSession();
        }

        [Fact]
        public void MetricsCountersAddUp()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Caldaria\Toolcaz\Metrics")) key.DeleteValue("SFBlockNum", false);
            ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(new Dictionary<string, double> { { "SFBlockNum", 2.5 } });
            ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(new Dictionary<string, double> { { "SFBlockNum", 4 } });
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Caldaria\Toolcaz\Metrics"))
                Assert.Equal("6.5", key.GetValue("SFBlockNum"));
        }
    }
}
