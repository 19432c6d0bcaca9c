using Caldaria.Toolcaz.UTILS;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The licence gate and its metrics, in a throwaway registry (Mono keeps it under $HOME/.mono/registry).
[Collection("Registry")]
public class LicenseTests
{
    private const string Key = @"Software\Caldaria\Toolcaz";

    static LicenseTests()
    {
        if (!(Environment.GetEnvironmentVariable("HOME") ?? "").StartsWith(Path.GetTempPath()))
            Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "toolcaz-" + Guid.NewGuid().ToString("N"))).FullName);
    }

    // The session frmLogin stores after the portal accepted a login.
    private static void WriteSession(string guid, string payLevel, DateTime dateLicense)
    {
        ClassLicenseToolcaz.SetKeyRegistryWin("iuPaylevel", payLevel);
        ClassLicenseToolcaz.SetKeyRegistryWin("iuDatelicense", dateLicense.ToString("yyyy-MM-dd"));
        ClassLicenseToolcaz.SetKeyRegistryWin("iuGuid", guid);
        ClassLicenseToolcaz.SetKeyRegistryWin("iuSerial", Guid.NewGuid().ToString("N").Substring(0, 20));
    }

    private static void ClearSession()
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            foreach (string name in new[] { "iuSerial", "iuGuid" }) key.DeleteValue(name, false);
    }

    private static string ThisMachine() =>
        (string)typeof(ClassLicenseToolcaz).Assembly.GetType("Caldaria.Toolcaz.UTILS.ClassUniqueID").GetMethod("GetUniqueID").Invoke(null, null);

    // Runs ToolcazIsLogin, closing any form it opens; tells whether one was opened.
    private static bool IsLogin(out bool formShown)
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
        ClearSession();
        Assert.False(IsLogin(out bool shown));
        Assert.True(shown);
        Assert.False(ClassLicenseToolcaz.ToolcazAccountIsFree());
        Assert.False(ClassLicenseToolcaz.ToolcazAccountIsPremium());
    }

    [Fact]
    public void GateLetsThroughWithSessionOfThisMachine()
    {
        try
        {
            WriteSession(ThisMachine(), "PREMIUM", DateTime.Today.AddDays(30));
            Assert.True(IsLogin(out bool shown));
            Assert.False(shown);
            Assert.True(ClassLicenseToolcaz.ToolcazAccountIsFree());
            Assert.True(ClassLicenseToolcaz.ToolcazAccountIsPremium());

            WriteSession(ThisMachine(), "PREMIUM", DateTime.Today.AddDays(-1));   // licence date passed
            Assert.True(ClassLicenseToolcaz.ToolcazAccountIsFree());
            Assert.False(ClassLicenseToolcaz.ToolcazAccountIsPremium());

            WriteSession(new string('0', 40), "PREMIUM", DateTime.Today.AddDays(30)); // another PC's session
            Assert.False(ClassLicenseToolcaz.ToolcazAccountIsFree());
        }
        finally { ClearSession(); }
    }

    [Fact]
    public void MetricsCountersAddUp()
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key + @"\Metrics")) key.DeleteValue("SFBlockNum", false);
        ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(new Dictionary<string, double> { { "SFBlockNum", 2.5 } });
        ClassLicenseToolcaz.ToolcazUpdateMetrics_WIN(new Dictionary<string, double> { { "SFBlockNum", 4 } });
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key + @"\Metrics"))
            Assert.Equal("6.5", key.GetValue("SFBlockNum"));
    }
}
