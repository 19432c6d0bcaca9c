/*
 * Drives the plan and profile forms from end to end through TestHost. Workbook runs a template
 * command to create an .xlsx and writes rows into its sheets by header name. TestHost.Drawing
 * builds the starting drawing from JSON made of the Layers constant and Block definitions. Draw
 * types the form command, its field=value settings, the save and draw buttons, the workbook path
 * and an optional insertion point, saves the drawing as JSON and reopens the form. The saved
 * drawing is then filtered with Of, either through Profiles for the two profile forms or inline
 * for the sewer plan form.
 */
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
        /// <summary>
        /// Holds layer 0 and every layer name that the settings and sheet rows below refer to, so
        /// each entity the commands draw has an existing layer to go on.
        /// </summary>
        const string Layers = "\"layers\":[{\"name\":\"0\"},{\"name\":\"TERRENO\"},{\"name\":\"TUBERIA\"},{\"name\":\"GRID\"},{\"name\":\"TEXTO\"},{\"name\":\"TABLA\"},{\"name\":\"EJE\"},{\"name\":\"BLOQUES\"}]";

        /// <summary>
        /// The dyn text is pasted unquoted inside the dynamicProperties array, so callers pass
        /// names already quoted, such as "\"Height\"". Each tag becomes an ATTDEF whose prompt
        /// equals its tag, stacked at y equal to its index: Block("POZO", "", "ID", "COTA") puts ID
        /// at [0,0,0] and COTA at [0,1,0]. With no tags the entities array is empty.
        /// </summary>
        static string Block(string name, string dyn = "", params string[] tags) =>
            "{\"name\":\"" + name + "\",\"dynamicProperties\":[" + dyn + "],\"entities\":[" +
            string.Join(",", tags.Select((t, i) => "{\"type\":\"ATTDEF\",\"Tag\":\"" + t + "\",\"Prompt\":\"" + t + "\",\"Position\":[0," + i + ",0]}")) + "]}";

        /// <summary>Makes the workbook with the template command, then writes each sheet's rows under its headers (adding the extra headers it lacks).</summary>
        static string Workbook(string template, string name, Dictionary<string, object[][]> sheets, params (string sheet, string column)[] extra)
        {
            // A stored session lets the template command through the licence gate.
            TestHost.Session();
            string path = TestHost.Path_(name);
            // The template command takes the output path as its answer and QUIT leaves the host,
            // so the file exists before XLWorkbook opens it below.
            TestHost.Run(template + "\n" + path + "\nQUIT\n");
            using (var wb = new XLWorkbook(path))
            {
                // The extra headers are added before any rows are written, so the header list read
                // for each sheet already contains them.
                foreach (var (sheet, column) in extra)
                {
                    var ws = wb.Worksheet(sheet);
                    // A missing header goes one column past the sheet's last used column; a header
                    // that is already present is left where it is.
                    if (!ws.Row(1).CellsUsed().Any(c => c.GetString() == column)) ws.Cell(1, ws.LastColumnUsed().ColumnNumber() + 1).Value = column;
                }
                foreach (var s in sheets)
                {
                    var ws = wb.Worksheet(s.Key);
                    // Header texts in column order; the position of a name in this list plus one
                    // is its sheet column.
                    var heads = ws.Row(1).CellsUsed().Select(c => c.GetString()).ToList();
                    // Each row is a flat list of alternating column name and value, written to
                    // sheet row r + 2, below the header. For example, Row("ID", "N1", "X_COORD",
                    // 0) puts N1 under ID and 0 under X_COORD in row 2.
                    for (int r = 0; r < s.Value.Length; r++)
                        for (int c = 0; c < s.Value[r].Length; c += 2)
                            ws.Cell(r + 2, heads.IndexOf((string)s.Value[r][c]) + 1).Value = s.Value[r][c + 1];
                }
                // Saves back to the same path the template command created.
                wb.Save();
            }
            return path;
        }

        /// <summary>
        /// Only packs the arguments into an array; the name/value pairing is read by Workbook, not
        /// checked here.
        /// </summary>
        static object[] Row(params object[] cells) => cells;

        /// <summary>Types the command, fills the form, saves its settings, draws, answers the file and point, saves the drawing; then reopens the form.</summary>
        static JObject Draw(string command, string button, Dictionary<string, string> settings, string workbook, string drawing, bool point)
        {
            // The drawing is saved to a JSON file named after the command, so each form test
            // writes its own file.
            string saved = TestHost.Path_(command + ".json");
            // Script order matters: the command opens the form, each key=value fills a field,
            // "Guardar settings" stores them, the button draws, the workbook path answers the file
            // prompt, the point is answered only for the profile forms, SAVE writes the drawing,
            // and the command is typed again to reopen the form before QUIT.
            string output = TestHost.Run(command + "\n" + string.Join("\n", settings.Select(s => s.Key + "=" + s.Value)) + "\nGuardar settings\n" + button + "\n" +
                workbook + "\n" + (point ? "100,50\n" : "") + "SAVE " + saved + "\n" + command + "\n\nQUIT\n", drawing);
            // Only the text after the last "[Formulario]" dump is checked, so values printed by
            // the first form cannot satisfy the asserts. If no dump was printed, LastIndexOf gives
            // -1, Substring throws and the test fails.
            string reopened = output.Substring(output.LastIndexOf("[Formulario]"));
            // Checkbox settings (the chk prefix) are expected as unquoted booleans and all others
            // as quoted text. For example, chkSBlocks=true must reappear as "  chkSBlocks: True"
            // and txbSBlocks_Scale=1 as "  txbSBlocks_Scale: \"1\"".
            foreach (var s in settings) Assert.Contains("  " + s.Key + ": " + (s.Key.StartsWith("chk") ? bool.Parse(s.Value).ToString() : "\"" + s.Value + "\""), reopened);
            return TestHost.Read(saved);
        }

        /// <summary>Each listed plane (1-2) has its table, the first at the picked point, its grid, node-ID blocks, crown and invert lines and ground line.</summary>
        static void Profiles(JObject d, string pipe, params string[] nodes)
        {
            // There are two tables because both tests set DrawPlane to "1-2", one plane per link.
            var tables = Of(d, "ACAD_TABLE", "TABLA").ToList();
            Assert.Equal(2, tables.Count);
            // The first table's position must equal the answered point 100,50 with z 0.
            Assert.Equal(new[] { 100.0, 50, 0 }, tables[0]["Position"].ToObject<double[]>());
            Assert.NotEmpty(Of(d, "LINE", "GRID"));
            // Node-ID labels are compared in drawing order; each plane labels its FROM and TO
            // node, so the shared middle node appears twice.
            Assert.Equal(nodes, Of(d, "INSERT", "BLOQUES").Where(b => (string)b["block"] == "ID_NODO").Select(b => (string)b["attributes"][0]["TextString"]));
            // Four pipe entities on TUBERIA, two for each plane; the entity type differs between
            // the water and sewer forms, so callers pass it.
            Assert.Equal(4, Of(d, pipe, "TUBERIA").Count());
            // One ground polyline on TERRENO for each plane.
            Assert.Equal(2, Of(d, "LWPOLYLINE", "TERRENO").Count());
        }

        /// <summary>
        /// A null layer matches every layer; type and layer are compared as exact strings.
        /// </summary>
        static IEnumerable<JToken> Of(JObject d, string type, string layer = null) =>
            d["entities"].Where(e => (string)e["type"] == type && (layer == null || (string)e["Layer"] == layer));

        [Fact]
        public void WaterProfileFormDrawsEachListedPlane()
        {
            // The node coordinates make each link a 3-4-5 triangle, 50 long in plan, matching the
            // LENGTH of 50 in every link row.
            var nodes = new[] { Row("ID", "N1", "X_COORD", 0, "Y_COORD", 0, "ELEVATION", 100), Row("ID", "N2", "X_COORD", 30, "Y_COORD", 40, "ELEVATION", 99), Row("ID", "N3", "X_COORD", 60, "Y_COORD", 80, "ELEVATION", 98) };
            // All links sit in profile 1 and only the plane differs. Invert is elevation minus the
            // 1.2 depth and gradient is elevation plus 5: Link("T1", …, 100, 99) gives INVERT_FROM
            // 98.8, INVERT_TO 97.8 and GRADIENT_FROM 105.
            object[] Link(string id, string from, string to, int plane, double e1, double e2) => Row("ID", id, "ID_FROM", from, "ID_TO", to, "PLANE", plane, "PROFILE", 1,
                "LAYER_TOPO", "TERRENO", "LAYER_PROFILE", "TUBERIA", "ELEV_FROM", e1, "ELEV_TO", e2, "DEPTH_FROM", 1.2, "DEPTH_TO", 1.2, "INVERT_FROM", e1 - 1.2, "INVERT_TO", e2 - 1.2,
                "GRADIENT_FROM", e1 + 5, "GRADIENT_TO", e2 + 5, "DIAMETER_MM", 110, "ATT_BCK_FROM", "A", "ATT_BCK_TO", "B", "LENGTH", 50, "FLOW", 2, "DIAMETER_TABLE", 110, "MATERIAL", "PVC");
            string xlsx = Workbook("TCAZ_WTEMPLATE", "water.xlsx", new Dictionary<string, object[][]> {
                ["BLOCKS"] = nodes,
                ["WPROFILE"] = new[] { Link("T1", "N1", "N2", 1, 100, 99), Link("T2", "N2", "N3", 2, 99, 98) } });
            // The drawing defines the two block names the settings refer to: ID_NODO with tag ID
            // and INFO with tag DATO.
            string dwg = TestHost.Drawing("water.json", "{" + Layers + ",\"blocks\":[" + Block("ID_NODO", "", "ID") + "," + Block("INFO", "", "DATO") + "]}");
            // Values are strings, as typed into the text boxes; "1-2" asks for both planes, which
            // Profiles expects.
            var settings = new Dictionary<string, string> {
                ["txbWProfile_DrawPlane"] = "1-2", ["txbWProfile_Box"] = "10", ["txbWProfile_SpaceBetween"] = "2", ["txbWProfile_ProfileTableSpace"] = "5",
                ["txbWProfile_InterpolationDistance"] = "5", ["txbWProfile_GradienteLayer"] = "TUBERIA", ["txbWProfile_Cross_BckInfoScale"] = "1", ["txbWProfile_Cross_BckInfoWFactor"] = "1",
                ["txbWProfileAxis_Layer"] = "EJE", ["txbWProfileGrid_IntervalX"] = "10", ["txbWProfileGrid_IntervalX_Format"] = "0+000", ["txbWProfileGrid_IntervalY"] = "1",
                ["txbWProfileGrid_IntervalY_Format"] = "DOUBLE", ["txbWProfileGrid_Layer"] = "GRID", ["txbWProfileGrid_MarginTop"] = "2", ["txbWProfileGrid_MarginBottom"] = "2",
                ["txbWProfileGrid_HText"] = "2", ["txbWProfileGrid_TextLayer"] = "TEXTO", ["txbWProfileGrid_TextWidthFactor"] = "0.8", ["txbWProfileTable_Layer"] = "TABLA",
                ["txbWProfileTable_HText"] = "2", ["txbWProfileTable_WidthMinCol"] = "2", ["txbWProfileTable_NumRows"] = "6",
                ["txbWProfileBlockID_Name"] = "ID_NODO", ["txbWProfileBlockID_Layer"] = "BLOQUES", ["txbWProfileBlockID_Scale"] = "1", ["txbWProfileBlockID_WidthFactor"] = "1",
                ["txbWProfileBlockInfo_Name"] = "INFO", ["txbWProfileBlockInfo_Layer"] = "BLOQUES", ["txbWProfileBlockInfo_Scale"] = "1", ["txbWProfileBlockInfo_WidthFactor"] = "1" };
            // Water pipes are drawn as LWPOLYLINE, and the point flag answers the insertion prompt
            // with 100,50.
            Profiles(Draw("TCAZ_WPROFILE", "btnWaterProfileDraw", settings, xlsx, dwg, true), "LWPOLYLINE", "N1", "N2", "N2", "N3");
        }

        [Fact]
        public void SewerFloorFormDrawsLinksManholesAndInvertLabels()
        {
            // BCK_ATTS holds the attribute values split at ';', in tag order. T1 has one interior
            // vertex in VERTICES, and its ELEV_INVERT row marks START_LINK with "X".
            string xlsx = Workbook("TCAZ_STEMPLATE", "sewerfloor.xlsx", new Dictionary<string, object[][]> {
                ["BLOCKS"] = new[] { Row("ID", "MH1", "X_COORD", 0, "Y_COORD", 0, "ELEVATION", 100, "INV_ELEVAT", 98.5, "BCK_NAME", "POZO", "BCK_LAYER", "BLOQUES", "BCK_ATTS", "MH1;100.00"),
                                     Row("ID", "MH2", "X_COORD", 40, "Y_COORD", 30, "ELEVATION", 99, "INV_ELEVAT", 97.9, "BCK_NAME", "POZO", "BCK_LAYER", "BLOQUES", "BCK_ATTS", "MH2;99.00") },
                ["POLYLINES"] = new[] { Row("ID", "T1", "ID_FROM", "MH1", "ID_TO", "MH2", "LAYER_PLAN", "TUBERIA") },
                ["VERTICES"] = new[] { Row("ID", "T1", "INDEX_V", 1, "X_COORD", 20, "Y_COORD", 25, "ELEVATION", 99.5) },
                ["ELEV_INVERT"] = new[] { Row("ID", "T1", "ID_FROM", "MH1", "ID_TO", "MH2", "START_LINK", "X", "FROM_BCK_ATTS", "98.50", "TO_BCK_ATTS", "97.90") } });
            // POZO has the two tags that each BCK_ATTS pair fills; BATEA carries the single COTA
            // tag used for the invert labels.
            string dwg = TestHost.Drawing("sewerfloor.json", "{" + Layers + ",\"blocks\":[" + Block("POZO", "", "ID", "COTA") + "," + Block("BATEA", "", "COTA") + "]}");
            // The two invert offsets, 3 and 5, are the distances checked at the end of the test.
            var settings = new Dictionary<string, string> {
                ["chkSBlocks"] = "true", ["txbSBlocks_Scale"] = "1", ["txbSBlocks_WidthFactor"] = "0.8", ["txbSBlocksMid_Scale"] = "1", ["txbSBlocksMid_WidthFactor"] = "1",
                ["chkSPolylines"] = "true", ["chkSElevInvert"] = "true", ["txbSElevInvert_Name"] = "BATEA", ["txbSElevInvert_Layer"] = "TEXTO", ["txbSElevInvert_Scale"] = "1",
                ["txbSElevInvert_WidthFactor"] = "1", ["txbSElevInvert_Offset"] = "3", ["txbSElevInvert_Offset_StartLink"] = "5", ["txbSBlockCross_Scale"] = "1", ["txbSBlockCross_WidthFactor"] = "1" };
            // The plan form asks for no insertion point.
            var d = Draw("TCAZ_SFLOOR", "btnSewerFloorDraw", settings, xlsx, dwg, false);
            // The polyline runs from MH1 (0,0) through the VERTICES point (20,25) to MH2 (40,30),
            // as 2D pairs.
            Assert.Equal("[[0.0,0.0],[20.0,25.0],[40.0,30.0]]", Of(d, "LWPOLYLINE", "TUBERIA").Single()["vertices"].ToString(Newtonsoft.Json.Formatting.None));
            // Attribute texts follow manhole order and then tag order, taken from BCK_ATTS.
            Assert.Equal(new[] { "MH1", "100.00", "MH2", "99.00" }, Of(d, "INSERT", "BLOQUES").SelectMany(b => b["attributes"].Select(a => (string)a["TextString"])));
            var labels = Of(d, "INSERT", "TEXTO").ToList();
            // The labels read 98.5 and 97.9, although the sheet holds the texts "98.50" and
            // "97.90".
            Assert.Equal(new[] { "98.5", "97.9" }, labels.Select(b => (string)b["attributes"][0]["TextString"]));
            // the start link's FROM label sits 5 along the link, the TO label 3 back from its end
            double Dist(JToken b, double x, double y) => System.Math.Round(System.Math.Sqrt(System.Math.Pow((double)b["Position"][0] - x, 2) + System.Math.Pow((double)b["Position"][1] - y, 2)), 6);
            // Distances are measured from the manhole centres MH1 (0,0) and MH2 (40,30), and
            // rounded to six places so floating error does not break the exact comparison with 5.0
            // and 3.0.
            Assert.Equal(new[] { 5.0, 3.0 }, new[] { Dist(labels[0], 0, 0), Dist(labels[1], 40, 30) });
        }

        [Fact]
        public void SewerProfileFormDrawsEachListedPlane()
        {
            // Each node carries the profile block POZO_P on BLOQUES with diameter 1.2, in columns
            // the template may lack; they are added as extra headers below.
            var nodes = new[] { Row("ID", "MH1", "X_COORD", 0, "Y_COORD", 0, "INV_ELEVAT", 98.5, "PROFILE_BKNAME", "POZO_P", "PROFILE_BKLAYER", "BLOQUES", "PROFILE_BKDIAM_M", 1.2),
                                Row("ID", "MH2", "X_COORD", 30, "Y_COORD", 40, "INV_ELEVAT", 97.5, "PROFILE_BKNAME", "POZO_P", "PROFILE_BKLAYER", "BLOQUES", "PROFILE_BKDIAM_M", 1.2),
                                Row("ID", "MH3", "X_COORD", 60, "Y_COORD", 80, "INV_ELEVAT", 96.5, "PROFILE_BKNAME", "POZO_P", "PROFILE_BKLAYER", "BLOQUES", "PROFILE_BKDIAM_M", 1.2) };
            // Invert is elevation minus 1.5 and rim equals elevation. T1 (100, 99) gives inverts
            // 98.5 and 97.5, and T2 (99, 98) gives 97.5 and 96.5, matching the nodes' INV_ELEVAT
            // values.
            object[] Link(string id, string from, string to, int plane, double e1, double e2) => Row("ID", id, "ID_FROM", from, "ID_TO", to, "START_LINK", "0", "PLANE", plane, "PROFILE", 1,
                "LAYER_TOPO", "TERRENO", "LAYER_PROFILE", "TUBERIA", "INVERT_FROM", e1 - 1.5, "INVERT_TO", e2 - 1.5, "ELEV_FROM", e1, "ELEV_TO", e2, "RIM_ELEV_FROM", e1, "RIM_ELEV_TO", e2,
                "DIAMETER_MM", 200, "LENGTH", 50, "INFOP_BKATTS_FROM", "A", "INFOP_BKATTS_TO", "B", "SLOPE", 2, "FLOW", 3, "TIPO_PAV", "ASFALTO", "DIAMETER_TABLE", 200);
            // The three tuples add the PROFILE_BK… headers to BLOCKS before the node rows are
            // written, so their names can be found.
            string xlsx = Workbook("TCAZ_STEMPLATE", "sewerprofile.xlsx", new Dictionary<string, object[][]> {
                ["BLOCKS"] = nodes, ["PROFILE"] = new[] { Link("T1", "MH1", "MH2", 1, 100, 99), Link("T2", "MH2", "MH3", 2, 99, 98) } },
                ("BLOCKS", "PROFILE_BKNAME"), ("BLOCKS", "PROFILE_BKLAYER"), ("BLOCKS", "PROFILE_BKDIAM_M"));
            // POZO_P gets a "Height" dynamic property, passed already quoted, and no attributes.
            string dwg = TestHost.Drawing("sewerprofile.json", "{" + Layers + ",\"blocks\":[" + Block("POZO_P", "\"Height\"") + "," + Block("ID_NODO", "", "ID") + "," + Block("INFO", "", "DATO") + "]}");
            // This form also takes a title width and uses seven table rows where the water form
            // uses six.
            var settings = new Dictionary<string, string> {
                ["txbSProfile_DrawPlane"] = "1-2", ["txbSProfile_Box"] = "10", ["txbSProfile_SpaceBetween"] = "2", ["txbSProfile_ProfileTableSpace"] = "5",
                ["txbSProfile_InterpolationDistance"] = "5", ["txbSProfile_Cross_BckInfoScale"] = "1", ["txbSProfile_Cross_BckInfoWFactor"] = "1",
                ["txbSProfileAxis_Layer"] = "EJE", ["txbSProfileGrid_IntervalX"] = "10", ["txbSProfileGrid_IntervalX_Format"] = "0+000", ["txbSProfileGrid_IntervalY"] = "1",
                ["txbSProfileGrid_IntervalY_Format"] = "DOUBLE", ["txbSProfileGrid_Layer"] = "GRID", ["txbSProfileGrid_MarginTop"] = "2", ["txbSProfileGrid_MarginBottom"] = "2",
                ["txbSProfileGrid_HText"] = "2", ["txbSProfileGrid_TextLayer"] = "TEXTO", ["txbSProfileGrid_TextWidthFactor"] = "0.8", ["txbSProfileTable_Layer"] = "TABLA",
                ["txbSProfileTable_HText"] = "2", ["txbSProfileTable_WidthMinCol"] = "2", ["txbSProfileTable_NumRows"] = "7", ["txbSProfileTable_WidthTitle"] = "4",
                ["txbSProfileBlockID_Name"] = "ID_NODO", ["txbSProfileBlockID_Layer"] = "BLOQUES", ["txbSProfileBlockID_Scale"] = "1", ["txbSProfileBlockID_WidthFactor"] = "1",
                ["txbSProfileBlockInfo_Name"] = "INFO", ["txbSProfileBlockInfo_Layer"] = "BLOQUES", ["txbSProfileBlockInfo_Scale"] = "1", ["txbSProfileBlockInfo_WidthFactor"] = "1" };
            // Sewer pipes are drawn as LINE entities rather than polylines.
            Profiles(Draw("TCAZ_SPROFILE", "btnSewerProfileDraw", settings, xlsx, dwg, true), "LINE", "MH1", "MH2", "MH2", "MH3");
        }
    }
}
