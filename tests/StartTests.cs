/*
 * Runs the built host as a separate process and checks what it prints, so each test reads only
 * console text and saved drawing files. The first test checks the order and nesting of the
 * plugin's menu macros, plus counting, saving and shutdown. The second starts the host under a
 * Spanish Colombian locale and only needs a clean exit. The third compares the host's command list
 * with the expected names and uses reflection to check which namespaces define two of the
 * commands.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Toolcaz.Tests
{
    public class StartTests
    {
        [Fact]
        public void HostLoadsPluginBuildsMenusRunsCountSavesAndTerminates()
        {
            string dwg = TestHost.Drawing("two.json", "{ \"entities\": [ {\"type\":\"LINE\",\"StartPoint\":[0,0,0],\"EndPoint\":[10,0,0]}, {\"type\":\"CIRCLE\",\"Center\":[5,5,0],\"Radius\":2} ] }");
            string saved = TestHost.Path_("two-saved.json");
            string output = TestHost.Run("COUNT\nALL\nSAVE " + saved + "\nQUIT\n", dwg);

            // Only the text before the first "Command:" prompt is the menu dump. Lines are trimmed
            // at the end only, so the leading spaces that show nesting depth survive.
            string[] menu = output.Substring(0, output.IndexOf("Command:")).Split('\n').Select(l => l.TrimEnd()).ToArray();
            // The capture takes the token after "=> ", so a line such as "Foo => COUNT" yields
            // "COUNT". Lines with no arrow give an empty capture and are dropped. Assert.Equal
            // then compares the macros in menu order.
            string[] macros = menu.Select(l => Regex.Match(l, "=> (\\S+)").Groups[1].Value).Where(m => m != "").ToArray();
            Assert.Equal(new[] {
                "TCAZ_START_SESSION", "TCAZ_GUID", "TCAZ_WFLOOR", "TCAZ_WPROFILE", "TCAZ_WSEQPROFILE", "TCAZ_EPANET",
                "TCAZ_SFLOOR", "TCAZ_SPROFILE", "TCAZ_SSEQPROFILE", "TCAZ_SWMM",
                "TCAZ_WTEMPLATE", "TCAZ_STEMPLATE", "TCAZ_TTEMPLATE", "TCAZ_SSQPROF_TEMP", "TCAZ_WSQPROF_TEMP",
                "TCAZ_TABLE", "TCAZ_DRAWNET_SET", "TCAZ_DRAWNET_NODE", "TCAZ_DRAWNET_LINK", "TCAZ_DRAWNET_XLS", "TCAZ_TEXT_TO_BLOCK",
                "TCAZ_TEXT_WFACTOR", "TCAZ_CROSS_XY_CONFIG", "TCAZ_CROSS_XY", "TCAZ_GRID_XY_CONFIG", "TCAZ_GRID_XY",
                "TCAZ_ADD_Z_POLYLINE", "TCAZ_DELAUNAY_INTERPOLATE", "TCAZ_DELAUNAY_DRAW", "TCAZ_DELAUNAY_JSON", "TCAZ_DELAUNAY_MYSQL",
                "COUNT" }, macros);
            // The exact indentation matters here: "[TOOLCAZ]" sits at two spaces, while "[TIN]"
            // sits at six, one level deeper.
            Assert.Contains("  [TOOLCAZ]", menu);
            Assert.Contains("      [TIN]", menu);
            Assert.Contains("  [Count Menu]", menu);

            // "ALL" answers the COUNT selection prompt, so the count must match the two entities
            // in the drawing.
            Assert.Contains("Selected 2 entities.", output);
            Assert.Equal(2, TestHost.Read(saved)["entities"].Count());
            Assert.EndsWith("Barra de menús: (vacía)", output.TrimEnd());
        }

        [Fact]
        public void HostStartsUnderTheUsersLocaleAndRunsACommand()
        {
            // Both paths are quoted so the arguments survive spaces in the test directory.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestHost.Dir, "acad.exe") + "\" \"" + Path.Combine(TestHost.Dir, "Toolcaz.dll") + "\"")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            // Only this variable differs from the usual run, so a failure points at start-up under
            // this culture.
            start.EnvironmentVariables["LANG"] = "es_CO.UTF-8";
            using (var host = Process.Start(start))
            {
                host.StandardInput.Write("COUNT\nALL\nQUIT\n");
                // Closing stdin gives the host end of input even if it never reaches QUIT.
                host.StandardInput.Close();
                // The output is read to the end before WaitForExit, which avoids a deadlock if the
                // host fills the pipe buffer.
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.Equal(0, host.ExitCode);
                Assert.Contains("Command: QUIT", output);
            }
        }

        [Fact]
        public void HostRegistersEveryCommandOfTheJoinedPieces()
        {
            string output = TestHost.Run("COMMANDS\nQUIT\n");
            // The first line naming "programando1" is taken as the space-separated command list.
            // First throws if no such line exists.
            var registered = output.Split('\n').First(l => l.Contains("programando1")).Trim().Split(' ');
            // Each expected name must appear in the list, but extra registered names do not fail
            // the test.
            foreach (string name in ("TCAZ_START_SESSION TCAZ_GUID TCAZ_WFLOOR TCAZ_WPROFILE TCAZ_WSEQPROFILE TCAZ_EPANET TCAZ_SFLOOR TCAZ_SPROFILE " +
                "TCAZ_SSEQPROFILE TCAZ_SWMM TCAZ_WTEMPLATE TCAZ_STEMPLATE TCAZ_TTEMPLATE TCAZ_SSQPROF_TEMP TCAZ_WSQPROF_TEMP TCAZ_TABLE " +
                "TCAZ_DRAWNET_SET TCAZ_DRAWNET_NODE TCAZ_DRAWNET_LINK TCAZ_DRAWNET_XLS TCAZ_TEXT_TO_BLOCK TCAZ_TEXT_WFACTOR " +
                "TCAZ_CROSS_XY_CONFIG TCAZ_CROSS_XY TCAZ_GRID_XY_CONFIG TCAZ_GRID_XY TCAZ_ADD_Z_POLYLINE TCAZ_DELAUNAY_INTERPOLATE " +
                "TCAZ_DELAUNAY_DRAW TCAZ_DELAUNAY_JSON TCAZ_DELAUNAY_MYSQL TCAZ_TABLE_UPDATE_XY TCAZ_SWMM_CONVERT_XLS TCAZ_CAD_TO_EPANET " +
                "TCAZ_EPANET_ADD_INFO_MODEL TCAZ_REMOVE_XDATA COUNT programando1 programando2 programando3 tcaz_pass xx1 delaunator").Split(' '))
                Assert.Contains(name, registered);
            // For each profile command, the first exported type with a method whose attribute
            // GlobalName matches must sit in a namespace below "Caldaria.Toolcaz.", not in the
            // root namespace itself.
            foreach (string name in new[] { "TCAZ_WPROFILE", "TCAZ_SPROFILE" })
                Assert.StartsWith("Caldaria.Toolcaz.", typeof(Caldaria.Toolcaz.ToolcazMenu).Assembly.GetExportedTypes()
                    .First(t => t.GetMethods().Any(m => m.GetCustomAttributes(typeof(Autodesk.AutoCAD.Runtime.CommandMethodAttribute), false)
                        .Cast<Autodesk.AutoCAD.Runtime.CommandMethodAttribute>().Any(a => a.GlobalName == name))).Namespace);
        }
    }
}
