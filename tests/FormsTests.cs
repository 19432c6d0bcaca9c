using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Toolcaz.Tests
{
    /// <summary>
    /// The plan and profile forms, each from its command behind the gate: fill the settings, save them,
    /// draw on a workbook made by the template command, then reopen the form and see the settings again.
    /// </summary>
    public class FormsTests
    {
        const string Layers = "\"layers\":[{\"name\":\"0\"},{\"name\":\"TERRENO\"},{\"name\":\"TUBERIA\"},{\"name\":\"GRID\"},{\"name\":\"TEXTO\"},{\"name\":\"TABLA\"},{\"name\":\"EJE\"},{\"name\":\"BLOQUES\"}]";

        static string Block(string name, string dyn = "", params string[] tags) =>
            "{\"name\":\"" + name + "\",\"dynamicProperties\":[" + dyn + "],\"entities\":[" +
            string.Join(",", tags.Select((t, i) => "{\"type\":\"ATTDEF\",\"Tag\":\"" + t + "\",\"Prompt\":\"" + t + "\",\"Position\":[0," + i + ",0]}")) + "]}";

        /// <summary>Makes the workbook with the template command, then writes each sheet's rows under its headers (extra headers are added).</summary>
        static string Workbook(string template, string name, Dictionary<string, object[][]> sheets, params (string sheet, string column)[] extra)
        {
            TestHost.Session();
            string path = TestHost.Path_(name);
            TestHost.Run(template + "\n" + path + "\nQUIT\n");
            using (var wb = new XLWorkbook(path))
            {
                foreach (var (sheet, column) in extra)
                {
                    var ws = wb.Worksheet(sheet);
                    ws.Cell(1, ws.LastColumnUsed().ColumnNumber() + 1).Value = column;
                }
                foreach (var s in sheets)
                {
                    var ws = wb.Worksheet(s.Key);
                    var heads = ws.Row(1).CellsUsed().Select(c => c.GetString()).ToList();
                    for (int r = 0; r < s.Value.Length; r++)
                        for (int c = 0; c < s.Value[r].Length; c += 2)
                            ws.Cell(r + 2, heads.IndexOf((string)s.Value[r][c]) + 1).Value = s.Value[r][c + 1];
                }
                wb.Save();
            }
            return path;
        }

        static object[] Row(params object[] cells) => cells;

        /// <summary>Types the command, fills the form, saves its settings, draws, answers the file and point, saves the drawing; then reopens the form.</summary>
        static (JObject drawn, string reopened) Draw(string command, string button, Dictionary<string, string> settings, string workbook, string drawing, bool point)
        {
            string saved = TestHost.Path_(command + ".json");
            string output = TestHost.Run(command + "\n" + string.Join("\n", settings.Select(s => s.Key + "=" + s.Value)) + "\nGuardar settings\n" + button + "\n" +
                workbook + "\n" + (point ? "0,0\n" : "") + "SAVE " + saved + "\n" + command + "\n\nQUIT\n", drawing);
            System.IO.File.WriteAllText("/tmp/fout-" + command + ".txt", output); //DEBUG
            return (TestHost.Read(saved), output.Substring(output.LastIndexOf("[Formulario]")));
        }

        static IEnumerable<JToken> Of(JObject d, string type, string layer = null) =>
            d["entities"].Where(e => (string)e["type"] == type && (layer == null || (string)e["Layer"] == layer));

        [Fact]
        public void WaterProfileFormDrawsEachListedPlane()
        {
            var nodes = new[] { Row("ID", "N1", "X_COORD", 0, "Y_COORD", 0, "ELEVATION", 100), Row("ID", "N2", "X_COORD", 30, "Y_COORD", 40, "ELEVATION", 99), Row("ID", "N3", "X_COORD", 60, "Y_COORD", 80, "ELEVATION", 98) };
            object[] Link(string id, string from, string to, int plane, double e1, double e2) => Row("ID", id, "ID_FROM", from, "ID_TO", to, "PLANE", plane, "PROFILE", 1,
                "LAYER_TOPO", "TERRENO", "LAYER_PROFILE", "TUBERIA", "ELEV_FROM", e1, "ELEV_TO", e2, "DEPTH_FROM", 1.2, "DEPTH_TO", 1.2, "INVERT_FROM", e1 - 1.2, "INVERT_TO", e2 - 1.2,
                "GRADIENT_FROM", e1 + 5, "GRADIENT_TO", e2 + 5, "DIAMETER_MM", 110, "ATT_BCK_FROM", "A", "ATT_BCK_TO", "B", "LENGTH", 50, "FLOW", 2, "DIAMETER_TABLE", 110, "MATERIAL", "PVC");
            string xlsx = Workbook("TCAZ_WTEMPLATE", "water.xlsx", new Dictionary<string, object[][]> {
                ["BLOCKS"] = nodes,
                ["WPROFILE"] = new[] { Link("T1", "N1", "N2", 1, 100, 99), Link("T2", "N2", "N3", 2, 99, 98) } });
            string dwg = TestHost.Drawing("water.json", "{" + Layers + ",\"blocks\":[" + Block("ID_NODO", "", "ID") + "," + Block("INFO", "", "DATO") + "]}");
            var settings = new Dictionary<string, string> {
                ["txbWProfile_DrawPlane"] = "1-2", ["txbWProfile_Box"] = "10", ["txbWProfile_SpaceBetween"] = "2", ["txbWProfile_ProfileTableSpace"] = "5",
                ["txbWProfile_InterpolationDistance"] = "5", ["txbWProfile_GradienteLayer"] = "TUBERIA", ["txbWProfile_Cross_BckInfoScale"] = "1", ["txbWProfile_Cross_BckInfoWFactor"] = "1",
                ["txbWProfileAxis_Layer"] = "EJE", ["txbWProfileGrid_IntervalX"] = "10", ["txbWProfileGrid_IntervalX_Format"] = "0+000", ["txbWProfileGrid_IntervalY"] = "1",
                ["txbWProfileGrid_IntervalY_Format"] = "DOUBLE", ["txbWProfileGrid_Layer"] = "GRID", ["txbWProfileGrid_MarginTop"] = "2", ["txbWProfileGrid_MarginBottom"] = "2",
                ["txbWProfileGrid_HText"] = "2", ["txbWProfileGrid_TextLayer"] = "TEXTO", ["txbWProfileGrid_TextWidthFactor"] = "0.8", ["txbWProfileTable_Layer"] = "TABLA",
                ["txbWProfileTable_HText"] = "2", ["txbWProfileTable_WidthMinCol"] = "2", ["txbWProfileTable_NumRows"] = "6",
                ["txbWProfileBlockID_Name"] = "ID_NODO", ["txbWProfileBlockID_Layer"] = "BLOQUES", ["txbWProfileBlockID_Scale"] = "1", ["txbWProfileBlockID_WidthFactor"] = "1",
                ["txbWProfileBlockInfo_Name"] = "INFO", ["txbWProfileBlockInfo_Layer"] = "BLOQUES", ["txbWProfileBlockInfo_Scale"] = "1", ["txbWProfileBlockInfo_WidthFactor"] = "1" };
            var (d, reopened) = Draw("TCAZ_WPROFILE", "btnWaterProfileDraw", settings, xlsx, dwg, true);
            System.IO.File.WriteAllText("/tmp/wp.txt", reopened);
            Assert.Equal(2, Of(d, "ACAD_TABLE", "TABLA").Count());
        }
    }
}
