/*
 * Exercises ClassLicenseToolcaz directly and through TestHost. The gate methods run on the test
 * thread while an Application.Idle handler closes any form they open, so a login or warning dialog
 * neither blocks the run nor goes unnoticed. TestHost.Session and NoSession set the registry state
 * each test starts from, and SetKeyRegistryWin changes single values to move between cases.
 */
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
        // Runs a gate, closing any form or message box it opens; tells whether one was opened.
        static bool Gate(Func<bool> gate, out bool formShown)
        {
            // The lambda captures this flag and sets it whenever it finds an open form.
            bool shown = false;
            // OpenForms is copied with ToList before closing, because closing a form changes the
            // collection being enumerated.
            EventHandler close = (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { shown = true; f.Close(); } };
            Application.Idle += close;
            // The finally block unhooks the handler even when the gate throws, so no closer stays
            // on Idle for later tests; formShown is set there because an out value must be
            // assigned on every path.
            try { return gate(); }
            finally { Application.Idle -= close; formShown = shown; }
        }

        static bool IsLogin(out bool formShown) => Gate(ClassLicenseToolcaz.ToolcazIsLogin, out formShown);

        [Fact]
        public void GateOpensLoginAndRefusesWithoutSession()
        {
            TestHost.NoSession();
            Assert.False(IsLogin(out bool shown));
            Assert.True(shown);
            // Without a session the premium check also fails, and it does so without opening any
            // form.
            Assert.False(ClassLicenseToolcaz.ToolcazAccountIsFree());
            Assert.False(Gate(ClassLicenseToolcaz.ToolcazAccountIsPremium, out shown));
            Assert.False(shown);
        }

        [Fact]
        public void PaidCommandTellsAFreeAccountWhyItDoesNothing()
        {
            TestHost.Session(premium: false);
            string output = TestHost.Run("TCAZ_SSQPROF_TEMP\nQUIT\n");
            Assert.Contains("[Mensaje] Licencia TOOLCAZ: Esta opción requiere una cuenta PREMIUM vigente", output);
            Assert.DoesNotContain("[Archivo]", output);
        }

        [Fact]
        public void GateLetsThroughOnlyThisMachinesSessionAndPremiumUntilItsDate()
        {
            TestHost.Session();
            Assert.True(IsLogin(out bool shown));
            Assert.False(shown);
            Assert.True(ClassLicenseToolcaz.ToolcazAccountIsFree());
            Assert.True(Gate(ClassLicenseToolcaz.ToolcazAccountIsPremium, out shown));
            Assert.False(shown);

            // An expired paid account is refused, and told so.
            ClassLicenseToolcaz.SetKeyRegistryWin("iuDatelicense", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            Assert.True(ClassLicenseToolcaz.ToolcazAccountIsFree());
            Assert.False(Gate(ClassLicenseToolcaz.ToolcazAccountIsPremium, out shown));
            Assert.True(shown);

            ClassLicenseToolcaz.SetKeyRegistryWin("iuGuid", new string('0', 40));   // a session stored on another PC
            Assert.False(ClassLicenseToolcaz.ToolcazAccountIsFree());
            // Clears the session so later tests start from no login.
            TestHost.NoSession();
        }

        [Fact]
        public void LoginWithThePortalUnreachableShowsTheErrorAndStoresNoSession()
        {
            TestHost.NoSession();   // the tests' PortalUrl is a closed port
            string output = TestHost.Run("TCAZ_START_SESSION\ntxtb_Email=a@b.c\ntxtb_Pass=x\nIniciar\n\nQUIT\n");
            Assert.Contains("[Mensaje] Error: Error al loguearse, contacte al administrador", output);
            // Convert.ToString turns a null into "", so this holds whether the serial value is
            // missing or empty.
            Assert.Equal("", Convert.ToString(ClassLicenseToolcaz.GetKeyRegistryWin("iuSerial")));
        }

        [Fact]
        public void MetricsCountersAddUp()
        {
            // throwOnMissing is false, so the counter starts from zero whether or not an earlier
            // run left a value.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Caldaria\Toolcaz\Metrics")) key.DeleteValue("SFBlockNum", false);
            ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(new Dictionary<string, double> { { "SFBlockNum", 2.5 } });
            ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(new Dictionary<string, double> { { "SFBlockNum", 4 } });
            // The counter is stored as a string, and the two updates add up: 2.5 + 4 = 6.5.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Caldaria\Toolcaz\Metrics"))
                Assert.Equal("6.5", key.GetValue("SFBlockNum"));
        }
    }
}
