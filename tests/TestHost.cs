using System;
using System.IO;
using Caldaria.Toolcaz.UTILS;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Toolcaz.Tests
{
    /// <summary>
    /// Runs the host start in-process, as a user at the console: the script holds the typed commands,
    /// the prompt answers and the dialog answers, one a line. Tests run with HOME (and so Mono's
    /// registry) in a throwaway folder.
    /// </summary>
    public static class TestHost
    {
        static readonly object gate = new object();
        public static readonly string Dir = Path.GetDirectoryName(new Uri(typeof(TestHost).Assembly.CodeBase).LocalPath);
        public static readonly string Work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "toolcaz-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;

        static TestHost()
        {
            // metrics go to a closed port on this machine: no answer stops nothing
            ClassLicenseToolcaz.SetKeyRegistryWin("PortalUrl", "http://127.0.0.1:9/");
        }

        public static string Path_(string name) => Path.Combine(Work, name);

        /// <summary>Starts the host with the plug-in (and the drawing, if given), types the script, returns what the console showed.
        /// A culture name (for instance "es-CO", decimal comma) runs it as a user with that locale.</summary>
        public static string Run(string script, string drawing = null, string culture = null)
        {
            lock (gate)
            {
                TextReader oldIn = Console.In; TextWriter oldOut = Console.Out;
                var oldCulture = System.Globalization.CultureInfo.CurrentCulture;
                if (culture != null) System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(culture);
                var output = new StringWriter();
                Console.SetIn(new StringReader(script)); Console.SetOut(output);
                try
                {
                    string plugin = Path.Combine(Dir, "Toolcaz.dll");
                    Autodesk.AutoCAD.Host.Program.Main(drawing == null ? new[] { plugin } : new[] { plugin, drawing });
                }
                finally { Console.SetIn(oldIn); Console.SetOut(oldOut); System.Globalization.CultureInfo.CurrentCulture = oldCulture; }
                return output.ToString();
            }
        }

        /// <summary>Writes the session frmLogin stores after the portal accepted a login (premium or free account).</summary>
        public static void Session(bool premium = true)
        {
            ClassLicenseToolcaz.SetKeyRegistryWin("iuSerial", "TESTSERIAL0000000000");
            ClassLicenseToolcaz.SetKeyRegistryWin("iuGuid", ClassUniqueID.GetUniqueID());
            ClassLicenseToolcaz.SetKeyRegistryWin("iuPaylevel", premium ? "PREMIUM" : "FREE");
            ClassLicenseToolcaz.SetKeyRegistryWin("iuDatelicense", DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"));
        }

        public static void NoSession() => ClassLicenseToolcaz.SetKeyRegistryWin("iuSerial", "");

        /// <summary>Writes a drawing file of the stand-in's JSON format.</summary>
        public static string Drawing(string name, string json)
        {
            string path = Path_(name);
            File.WriteAllText(path, json);
            return path;
        }

        public static JObject Read(string drawing) => JObject.Parse(File.ReadAllText(drawing));
    }
}
