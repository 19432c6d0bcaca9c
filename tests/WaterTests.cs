/*
 * Exercises the water-network commands end to end. Each test writes a session, fills in a workbook
 * made by a template command, runs the commands through TestHost.Run, then reads the saved
 * drawing, the report or the EPANET .inp file. Book runs the template command and appends rows
 * given as pipe-separated strings. Plan and ProfileBook hold the network rows, while Floor and
 * ProfileForm type form fields as name=value lines, ending with the button name and the workbook
 * path. Saved pairs each run with a fresh copy of the Dwg drawing and returns the saved entities,
 * which Of filters by type and layer.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Toolcaz.Tests
{
    /// <summary>
    /// Water jobs typed in the host behind the gate, on workbooks made by the template commands and
    /// filled in as a user does; plus the slips issue 9 lists.
    /// </summary>
    public class WaterTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a premium session
        /// written.
        /// </summary>
        public WaterTests() { TestHost.Session(); }

        // Layers and blocks the jobs check for: node block NODO (ID, COTA), mid block DIAM (D), profile
        // blocks ID_NODO, INFO, dynamic EJE, crossing CRUCE and its dynamic info block CRUCE_INFO.
        const string Dwg = @"{ ""layers"": [ {""name"":""0""}, {""name"":""TUBERIA""}, {""name"":""NODOS""}, {""name"":""TERRENO""}, {""name"":""GRID""}, {""name"":""TEXTO""}, {""name"":""TABLA""}, {""name"":""EJE""}, {""name"":""CRUCES""} ],
  ""blocks"": [ {""name"":""NODO"",""entities"":[ {""type"":""ATTDEF"",""Tag"":""ID"",""Position"":[0,1,0]}, {""type"":""ATTDEF"",""Tag"":""COTA"",""Position"":[0,-1,0]} ]},
    {""name"":""DIAM"",""entities"":[ {""type"":""ATTDEF"",""Tag"":""D"",""Position"":[0,1,0]} ]},
    {""name"":""ID_NODO"",""entities"":[ {""type"":""ATTDEF"",""Tag"":""ID"",""Position"":[0,1,0]} ]},
    {""name"":""INFO"",""entities"":[ {""type"":""ATTDEF"",""Tag"":""N"",""Position"":[0,2,0]} ]},
    {""name"":""EJE"",""dynamicProperties"":[""XHorizontal"",""HLowerLine"",""HTopLine""],""entities"":[]},
    {""name"":""CRUCE"",""entities"":[ {""type"":""CIRCLE"",""Center"":[0,0,0],""Radius"":0.5} ]},
    {""name"":""CRUCE_INFO"",""dynamicProperties"":[""HorizontalLine"",""SlopingLine"",""AngleSlopingLine""],""entities"":[ {""type"":""ATTDEF"",""Tag"":""T"",""Position"":[0,1,0]} ]} ] }";

        // Files in the tests' shared folder, named apart from the other classes' files.
        static string P(string name) => TestHost.Path_("w-" + name);

        /// <summary>
        /// QUIT is appended so every script ends the host session.
        /// </summary>
        static string Run(string script, string drawing = null) => TestHost.Run(script + "\nQUIT\n", drawing);

        /// <summary>
        /// Each call writes its own copy of Dwg, named after the test, so tests never share a
        /// drawing. SAVE is appended so the result can be read back as JSON.
        /// </summary>
        static JToken[] Saved(string script, string name, out string output)
        {
            string saved = P(name + "-saved.json");
            output = Run(script + "\nSAVE " + saved, TestHost.Drawing("w-" + name + ".json", Dwg));
            return TestHost.Read(saved)["entities"].ToArray();
        }

        /// <summary>
        /// A null layer keeps entities on every layer.
        /// </summary>
        static JToken[] Of(JToken[] d, string type, string layer = null) => d.Where(e => (string)e["type"] == type && (layer == null || (string)e["Layer"] == layer)).ToArray();

        /// <summary>Runs the template command, then adds rows "SHEET|v|v…" under the headers (a new sheet takes its first row as headers; "'" keeps a number as text).</summary>
        static string Book(string template, string name, params string[] rows)
        {
            string path = P(name);
            // The template command's one prompt is the path, and it must report success before any
            // rows are added.
            Assert.Contains("creada sin problemas", Run(template + "\n" + path));
            using (var wb = new XLWorkbook(path))
            {
                foreach (string row in rows)
                {
                    string[] v = row.Split('|');
                    if (!wb.TryGetWorksheet(v[0], out IXLWorksheet ws)) ws = wb.AddWorksheet(v[0]);
                    // New rows go after the last used row. On a new sheet LastRowUsed is null, so
                    // the first row given lands in row 1 and serves as the headers.
                    int r = (ws.LastRowUsed()?.RowNumber() ?? 0) + 1;
                    // v[0] is the sheet name, so v[c] goes to column c. Values that parse as
                    // invariant numbers are stored as numbers, and empty strings leave the cell
                    // blank. Anything else is stored as text with any leading apostrophe removed,
                    // so "'1" stays the text 1.
                    for (int c = 1; c < v.Length; c++)
                        if (double.TryParse(v[c], NumberStyles.Float, CultureInfo.InvariantCulture, out double n)) ws.Cell(r, c).Value = n;
                        else if (v[c] != "") ws.Cell(r, c).SetValue(v[c].TrimStart('\''));
                }
                wb.Save();
            }
            return path;
        }

        // Plan nodes A(0,0) B(10,0) C(10,10); T1 A-B straight, T2 B-C through two vertices given out of INDEX_V order.
        static readonly string[] Plan = { "BLOCKS|A|0|0|100|NODO|NODOS|A;100", "BLOCKS|B|10|0|99|NODO|NODOS|B;99", "BLOCKS|C|10|10|98|NODO|NODOS|C;98",
            "POLYLINES|T1|A|B|TUBERIA|DIAM|NODOS|110", "POLYLINES|T2|B|C|TUBERIA|DIAM|NODOS|90",
            "VERTICES|T2|2|12|8|98.5|1.2|97", "VERTICES|T2|1|12|2|98.8|1.2|97.5" };

        /// <summary>
        /// Each form field is typed as name=value; the bools print as True or False. Node blocks
        /// are at scale 2 and 3D is on. The button name runs the job, and the last line answers the
        /// workbook prompt.
        /// </summary>
        static string Floor(bool polylines, bool mid, string book) =>
            "TCAZ_WFLOOR\nchkWBlocks=true\ntxbWBlocks_Scale=2\ntxbWBlocks_WidthFactor=0.8\nchkWBlocksMid=" + mid + "\ntxbWBlocksMid_Scale=1\ntxbWBlocksMid_WidthFactor=1\n" +
            "chkWPolylines=" + polylines + "\nchk3D=true\nbtnWaterFloorDraw\n" + book;

        [Fact]
        public void TemplateHasEverySheetAndTheSixSettingsRows()
        {
            // A file already at the chosen path is replaced.
            string path = P("template.xlsx");
            File.WriteAllText(path, "no es un libro");
            Assert.Contains("creada sin problemas", Run("TCAZ_WTEMPLATE\n" + path));
            using (var wb = new XLWorkbook(path))
            {
                // All eight sheets, in this order.
                Assert.Equal(new[] { "HELP", "BLOCKS", "POLYLINES", "VERTICES", "WPROFILE", "WPROFILE_SETTINGS", "TOPOGRAPHY", "CROSSINGS" }, wb.Worksheets.Select(w => w.Name));
                // Skip(1) drops the header row; the first cell names each settings row.
                var settings = wb.Worksheet("WPROFILE_SETTINGS").RowsUsed().Skip(1).Select(r => r.Cell(1).GetString());
                Assert.Equal(new[] { "TITLE", "ORIENTATION", "FIELDS", "FORMAT", "ROW_HEIGHT", "WIDTH_FACTOR" }, settings);
                // Column 7 of BLOCKS holds the attribute values, the column Plan fills with text
                // such as A;100.
                Assert.Equal("BCK_ATTS", wb.Worksheet("BLOCKS").Cell(1, 7).GetString());
            }
        }

        [Fact]
        public void FloorDraws3DPolylinesThroughVerticesWithNodeAndMidBlocks()
        {
            var d = Saved(Floor(true, true, Book("TCAZ_WTEMPLATE", "floor.xlsx", Plan)), "floor", out _);
            // Pipes are keyed by their first xdata value, the pipe ID from the POLYLINES sheet.
            var pipes = Of(d, "POLYLINE", "TUBERIA").ToDictionary(e => (string)e["xdata"][0][1][1], e => e["vertices"].ToObject<double[][]>());
            Assert.Equal(new[] { new[] { 0.0, 0, 100 }, new[] { 10.0, 0, 99 } }, pipes["T1"]);
            // T2's vertices come sorted by INDEX_V, (12,2) before (12,8), although Plan lists
            // index 2 first. Each vertex's z is its ELEVATION column.
            Assert.Equal(new[] { new[] { 10.0, 0, 99 }, new[] { 12.0, 2, 98.8 }, new[] { 12.0, 8, 98.5 }, new[] { 10.0, 10, 98 } }, pipes["T2"]);
            var nodes = Of(d, "INSERT", "NODOS").Where(e => (string)e["block"] == "NODO").ToArray();
            // Node C's position is taken from X, Y and the fourth BLOCKS column, its attributes
            // are split from "C;98", and its scale of 2 comes from the form.
            Assert.Equal(new[] { 10.0, 10, 98 }, nodes[2]["Position"].ToObject<double[]>());
            Assert.Equal(new[] { "C", "98" }, nodes[2]["attributes"].Select(a => (string)a["TextString"]));
            Assert.Equal(2.0, (double)nodes[2]["ScaleFactors"][0]);
            var mid = Of(d, "INSERT").Where(e => (string)e["block"] == "DIAM").ToArray();
            // (12,5) is both T2's halfway point along its length 2√8 + 6 and the middle of its
            // central segment; the mid block sits at z 0.
            Assert.Equal(new[] { 12.0, 5, 0 }, mid[1]["Position"].ToObject<double[]>());
            Assert.All(mid, m => Assert.Equal("NODOS", (string)m["Layer"]));
            // The mid block shows the last POLYLINES column, 90 for T2.
            Assert.Equal("90", (string)mid[1]["attributes"][0]["TextString"]);
        }

        [Fact]
        public void Floor3DWithoutPolylinesLeavesNoEmptyPolyline()
        {
            var d = Saved(Floor(false, false, Book("TCAZ_WTEMPLATE", "floor-np.xlsx", Plan)), "floor-np", out _);
            // With polylines off, not even an empty 3D polyline is left. With mid blocks off, only
            // the three node blocks are inserted.
            Assert.Empty(Of(d, "POLYLINE"));
            Assert.Equal(3, Of(d, "INSERT").Length);
        }

        [Fact]
        public void FloorSavedWithPlanPolylinesOpensAgainAndExportsToEpanet()
        {
            string saved = P("floor2d-saved.json"), inp = P("floor2d.inp");
            // The same floor with chk3D switched to false, so the pipes are drawn as plan
            // LWPOLYLINEs.
            Run(Floor(true, false, Book("TCAZ_WTEMPLATE", "floor2d.xlsx", Plan)).Replace("chk3D=true", "chk3D=false") + "\nSAVE " + saved, TestHost.Drawing("w-floor2d.json", Dwg));
            Assert.Equal(2, TestHost.Read(saved)["entities"].Count(e => (string)e["type"] == "LWPOLYLINE"));
            // Reopens the saved drawing and exports everything. Skip(2) passes the section header
            // and the column-title line, and T2 is expected as N1-N2 with its two plan vertices.
            Run("TCAZ_CAD_TO_EPANET\nALL\n" + inp, saved);
            Assert.Equal(new[] { " N1-N2\t12\t2", " N1-N2\t12\t8" }, File.ReadAllLines(inp).SkipWhile(l => l != "[VERTICES]").Skip(2).TakeWhile(l => l != ""));
        }

        [Fact]
        public void FloorReportsMissingColumnAndUnknownBlock()
        {
            // Adds a node whose block, VALVULA, is not defined in Dwg.
            string book = Book("TCAZ_WTEMPLATE", "floor-bad.xlsx", Plan.Concat(new[] { "BLOCKS|D|5|5|99|VALVULA|NODOS|D" }).ToArray());
            // Deleting column 5 of VERTICES removes ELEVATION.
            using (var wb = new XLWorkbook(book)) { wb.Worksheet("VERTICES").Column(5).Delete(); wb.Save(); }
            string report = P("floor-report.txt");
            // The extra answer is the report path; the saved drawing shows that nothing was drawn.
            var d = Saved(Floor(true, false, book) + "\n" + report, "floor-bad", out string output);
            Assert.Contains("[Mensaje] Advertencia: Error al dibujar el archivo de Excel", output);
            Assert.Empty(d);
            string text = File.ReadAllText(report);
            // Both faults land in one report, each under its sheet.
            Assert.Matches(@"\[VERTICES\]:\s*\*ELEVATION", text);
            Assert.Matches(@"\[BLOCKS\]:\s*\*VALVULA", text);
        }

        [Fact]
        public void FloorTakesABlockNameTypedWithATrailingSpaceBesideTheSameNameWithout()
        {
            // Adds a node whose block is "NODO " with a trailing space beside rows using "NODO".
            // The run must still insert the first three nodes and draw both pipes.
            var d = Saved(Floor(true, false, Book("TCAZ_WTEMPLATE", "floor-space.xlsx", Plan.Concat(new[] { "BLOCKS|D|5|5|99|NODO |NODOS|D;99" }).ToArray())), "floor-space", out _);
            Assert.Equal(new[] { "A", "B", "C" }, Of(d, "INSERT", "NODOS").Take(3).Select(e => (string)e["attributes"][0]["TextString"]));
            Assert.Equal(2, Of(d, "POLYLINE", "TUBERIA").Length);
        }

        // T1 from A (ground 100, invert 98.8) to B (99, 97.8), 10 m, through a vertex at 5 m; crossings "X|distance|ground".
        static string ProfileBook(string name, string vertexGround, params string[] crossings) => Book("TCAZ_WTEMPLATE", name, Plan.Take(3).Concat(new[] {
                "WPROFILE|T1|A|B|1|1|TERRENO|TUBERIA|100|99|1.2|1.2|98.8|97.8|99.5|98.5|110|A;100|B;99|10|10|2.5|ASF|4|PVC",
                "VERTICES|T1|1|5|0|" + vertexGround + "|1.2|99|||||",
                "TOPOGRAPHY|1|-5|-5|100.5", "TOPOGRAPHY|2|15|-5|99.2", "TOPOGRAPHY|3|15|15|97.5", "TOPOGRAPHY|4|-5|15|98.9", "TOPOGRAPHY|5|5|5|99.4" })
            .Concat(crossings.Select(c => c.Split('|')).Select(c => "CROSSINGS|" + c[0] + "|T1|" + c[1] + "|CRUCE|CRUCES|200|" + c[2] + "|1.5|{CBProfile}")).ToArray());

        /// <summary>
        /// The last answer, "0,0", is the insertion point. Interpolation switches ground sampling
        /// on the TIN every metre; the gradient grid is off, and crossings are on with CRUCE_INFO.
        /// </summary>
        static string ProfileForm(bool interpolate, string book) =>
            "TCAZ_WPROFILE\ntxbWProfile_DrawPlane=1\ntxbWProfile_Box=1\ntxbWProfile_SpaceBetween=2\ntxbWProfile_ProfileTableSpace=2\n" +
                "chkWProfile_InterpolationDraw=" + interpolate + "\ntxbWProfile_InterpolationDistance=1\nchkWProfile_Gradiente=false\nchkWProfile_GradienteIndependent=true\n" +
                "chkWProfile_Cross=true\ntxbWProfile_Cross_BckInfo=CRUCE_INFO\ntxbWProfile_Cross_BckInfoLayer=CRUCES\ntxbWProfile_Cross_BckInfoScale=1\ntxbWProfile_Cross_BckInfoWFactor=1\n" +
                "txbWProfileAxis_BlockName=EJE\ntxbWProfileAxis_Layer=EJE\ntxbWProfileGrid_IntervalX=5\ntxbWProfileGrid_IntervalX_Format=0\ntxbWProfileGrid_IntervalY=1\n" +
                "txbWProfileGrid_IntervalY_Format=0.00\ntxbWProfileGrid_Layer=GRID\ntxbWProfileGrid_MarginTop=1\ntxbWProfileGrid_MarginBottom=1\ntxbWProfileGrid_HText=0.2\n" +
                "txbWProfileGrid_TextLayer=TEXTO\ntxbWProfileGrid_TextWidthFactor=0.8\ntxbWProfileTable_Layer=TABLA\ntxbWProfileTable_HText=0.2\ntxbWProfileTable_WidthMinCol=1\n" +
                "txbWProfileTable_NumRows=6\ntxbWProfileBlockID_Name=ID_NODO\ntxbWProfileBlockID_Layer=NODOS\ntxbWProfileBlockID_Scale=1\ntxbWProfileBlockID_WidthFactor=1\n" +
                "txbWProfileBlockInfo_Name=INFO\ntxbWProfileBlockInfo_Layer=NODOS\ntxbWProfileBlockInfo_Scale=1\ntxbWProfileBlockInfo_WidthFactor=1\nbtnWaterProfileDraw\n" + book + "\n0,0";

        /// <summary>
        /// The first CRUCE_INFO insert's attribute text, the pipe elevation at that crossing.
        /// </summary>
        static string CrossingText(JToken[] d) => (string)Of(d, "INSERT", "CRUCES").First(e => (string)e["block"] == "CRUCE_INFO")["attributes"][0]["TextString"];

        [Fact]
        public void ProfileWithoutGradientDrawsNoGradientGridAndTakesGroundFromTheTin()
        {
            var d = Saved(ProfileForm(true, ProfileBook("profile.xlsx", "99.5", "X1|4|99.6")), "profile", out _);
            // Elevations 97.8..100 with one metre margins: grid rows 96..101, nothing above them.
            Assert.Equal(5.0, Of(d, "LINE", "GRID").Max(e => (double)e["EndPoint"][1]));
            Assert.Single(Of(d, "ACAD_TABLE", "TABLA"));
            Assert.Equal(new[] { "A", "B" }, Of(d, "INSERT", "NODOS").Where(e => (string)e["block"] == "ID_NODO").Select(e => (string)e["attributes"][0]["TextString"]));
            // One CRUCE block for the one crossing.
            Assert.Single(Of(d, "INSERT", "CRUCES").Where(e => (string)e["block"] == "CRUCE"));
            // Ground sampled every metre on the TIN: 1 m from A, plan (1,0) in triangle 1-2-5, z = 99.885 (grid base 96).
            var ground = Assert.Single(Of(d, "LWPOLYLINE", "TERRENO"))["vertices"].ToObject<double[][]>();
            // Sampling every metre along 10 m gives more points than the two nodes alone.
            Assert.True(ground.Length > 10);
            // Trace: the triangle (-5,-5,100.5), (15,-5,99.2), (5,5,99.4) lies on z = 99.95 −
            // 0.065x − 0.045y, so plan point (1,0) gets 99.885, drawn at y 99.885 − 96 = 3.885.
            Assert.Contains(ground, v => v[0] == 5 && System.Math.Abs(v[1] - 3.885) < 1e-9);
            // The pipe at the crossing is its invert, 6 m before B: 97.8 + 6 × 1 / 10.
            Assert.Equal("98.4", CrossingText(d));
        }

        [Fact]
        public void ProfileGroundWithoutTinRunsForwardThroughEveryCrossing()
        {
            // The vertex's hump makes the drawn line longer than 5.5 m before the vertex at 5 m; 8 m lies past the last vertex.
            var d = Saved(ProfileForm(false, ProfileBook("profile-nt.xlsx", "103", "X1|5.5|101", "X2|8|100")), "profile-nt", out _);
            var ground = Assert.Single(Of(d, "LWPOLYLINE", "TERRENO"))["vertices"].ToObject<double[][]>();
            // Offsets from the first point are A, the vertex, both crossings in order, then B; the
            // crossing beyond the last vertex still gets its point.
            Assert.Equal(new[] { 0, 5, 5.5, 8, 10 }, ground.Select(v => v[0] - ground[0][0]));
            // 98.25 = 98.8 − 5.5 × (98.8 − 97.8) / 10, the invert on the straight A to B line at
            // 5.5 m.
            Assert.Equal("98.25", CrossingText(d));
        }

        [Fact]
        public void SequenceProfileFindsTheTwoRoutesOfTheTemplateSample()
        {
            string book = P("seq.xlsx"), result = P("WaterSequenceProfiles.xlsx");
            // TCAZ_WSQPROF_TEMP writes a workbook that already holds a sample network.
            Assert.Contains("creada sin problemas", Run("TCAZ_WSQPROF_TEMP\n" + book));
            // The second answer is the path of the result workbook.
            Run("TCAZ_WSEQPROFILE\n" + book + "\n" + result);
            using (var wb = new XLWorkbook(result))
                Assert.Equal(new[] { "A B 1", "B C 1", "A B 2", "B D 2", "D C 2" },
                    wb.Worksheet("SEQ_PROFILE").RowsUsed().Skip(1).Select(r => string.Join(" ", r.Cells(1, 3).Select(c => c.GetString()))));
        }

        [Fact]
        public void EpanetWritesEverySectionOnceWithValveDescriptionsAndFixedStatuses()
        {
            // The template has no EPA_* sheets, so each header row given first creates its sheet
            // with those headers. "'1" keeps the Order Bulk value as text.
            string book = Book("TCAZ_WTEMPLATE", "epa.xlsx",
                "EPA_NODE|ID|X_COORD|Y_COORD|ELEVATION|B_DEMAND|PATTERN|TAG|DESCRIPTION", "EPA_NODE|J1|0|0|100|1.5|P1|Z1|nodo uno", "EPA_NODE|J2|100|0|99|2",
                "EPA_RESERVOIR|ID|X_COORD|Y_COORD|ELEVATION|PATTERN|TAG|DESCRIPTION", "EPA_RESERVOIR|R1|-50|0|130",
                "EPA_TANK|ID|X_COORD|Y_COORD|ELEVATION|INIT_LEVEL|MIN_LEVEL|MAX_LEVEL|DIAMETER|MIN_VOLUMEN|VOL_CURVE|TAG|DESCRIPTION", "EPA_TANK|TK1|100|50|120|2|0|5|10|0",
                "EPA_PIPE|ID|ID_FROM|ID_TO|LENGTH|DIAMETER|ROUGHNESS|MINOR_LOSS|STATUS|TAG|DESCRIPTION", "EPA_PIPE|P1|R1|J1|50|200|0.0015|0|Open||tubo", "EPA_PIPE|P2|J2|TK1|50|150|0.0015|0|Open",
                "EPA_PUMP|ID|ID_FROM|ID_TO|CURVE_HEAD|POWER|SPEED|PATTERN|INIT_STATUS|TAG|DESCRIPTION",
                "EPA_VALVE|ID|ID_FROM|ID_TO|DIAMETER|TYPE_VALVE|SETTING_VALVE|MINOR_LOSS|STATUS|TAG|DESCRIPTION",
                "EPA_VALVE|V1|J1|J2|150|PRV|30|0|Active|VT|reductora", "EPA_VALVE|V2|J2|J1|100|TCV|5|0|Closed",
                "EPA_PATTERN|ID|PERIOD|MULTIPLIER", "EPA_PATTERN|P1|1|0.8", "EPA_PATTERN|P1|2|1.2",
                "EPA_DEFAULTS|EPA_SECTION|EPA_PARAMETER|EPA_VALUE", "EPA_DEFAULTS|REACTIONS|Order Bulk|'1", "EPA_DEFAULTS|OPTIONS|Units|LPS",
                "VERTICES|P2|1|100|25");
            string inp = P("ModelWater.inp");
            // The second answer is the .inp path.
            Assert.Contains("[Mensaje] Estado: Proceso terminado", Run("TCAZ_EPANET\n" + book + "\n" + inp));
            string[] lines = File.ReadAllLines(inp);
            // Every section header appears once, in this order.
            Assert.Equal(new[] { "[TITLE]", "[JUNCTIONS]", "[RESERVOIRS]", "[TANKS]", "[PIPES]", "[PUMPS]", "[VALVES]", "[TAGS]", "[DEMANDS]", "[STATUS]", "[PATTERNS]",
                "[CURVES]", "[CONTROLS]", "[RULES]", "[ENERGY]", "[EMITTERS]", "[QUALITY]", "[SOURCES]", "[REACTIONS]", "[MIXING]", "[TIMES]", "[REPORT]", "[OPTIONS]",
                "[COORDINATES]", "[VERTICES]", "[LABELS]", "[BACKDROP]", "[END]" }, lines.Where(l => l.StartsWith("[")));
            // A valve's description follows a ";" at the end of its row.
            Assert.Contains(" V1\tJ1\tJ2\t150\tPRV\t30\t0\t;reductora", lines);
            // Collects a section's lines up to the next bracketed header, joined with newlines; a
            // trailing blank line gives the final "\n".
            string Section(string name) => string.Join("\n", lines.SkipWhile(l => l != name).Skip(1).TakeWhile(l => !l.StartsWith("[")));
            // Only V2 is listed: its Closed status is fixed, while the Active PRV and the Open
            // pipes are not.
            Assert.Equal(";ID\tStatus/Setting\n V2\tClosed\n", Section("[STATUS]"));
            // The text "1" from the defaults sheet is written as 1.
            Assert.Contains(" Order Bulk\t1", Section("[REACTIONS]"));
            Assert.Contains(" Units\tLPS", Section("[OPTIONS]"));
            // P2's vertex, taken from the VERTICES sheet.
            Assert.Contains(" P2\t100\t25", Section("[VERTICES]"));
        }

        [Fact]
        public void EpanetWritesDecimalPointsUnderACommaLocale()
        {
            string book = Book("TCAZ_WTEMPLATE", "epa-co.xlsx",
                "EPA_NODE|ID|X_COORD|Y_COORD|ELEVATION|B_DEMAND|PATTERN|TAG|DESCRIPTION", "EPA_NODE|J1|0.25|0|100.5|1.5", "EPA_NODE|J2|100|0.75|99|2",
                "EPA_RESERVOIR|ID|X_COORD|Y_COORD|ELEVATION|PATTERN|TAG|DESCRIPTION", "EPA_TANK|ID|X_COORD|Y_COORD|ELEVATION|INIT_LEVEL|MIN_LEVEL|MAX_LEVEL|DIAMETER|MIN_VOLUMEN|VOL_CURVE|TAG|DESCRIPTION",
                "EPA_PIPE|ID|ID_FROM|ID_TO|LENGTH|DIAMETER|ROUGHNESS|MINOR_LOSS|STATUS|TAG|DESCRIPTION", "EPA_PIPE|P1|J1|J2|100.25|200|0.0015|0|Open",
                "EPA_PUMP|ID|ID_FROM|ID_TO|CURVE_HEAD|POWER|SPEED|PATTERN|INIT_STATUS|TAG|DESCRIPTION", "EPA_VALVE|ID|ID_FROM|ID_TO|DIAMETER|TYPE_VALVE|SETTING_VALVE|MINOR_LOSS|STATUS|TAG|DESCRIPTION",
                "EPA_PATTERN|ID|PERIOD|MULTIPLIER", "EPA_DEFAULTS|EPA_SECTION|EPA_PARAMETER|EPA_VALUE", "VERTICES|P1|1|50.5|0.5");
            string inp = P("ModelWater-co.inp");
            // Runs under es-CO, whose decimal separator is a comma; every value must still be
            // written with a point.
            Assert.Contains("[Mensaje] Estado: Proceso terminado", TestHost.Run("TCAZ_EPANET\n" + book + "\n" + inp + "\nQUIT\n", null, "es-CO"));
            string[] lines = File.ReadAllLines(inp);
            // J1's junction row: elevation, demand, an empty pattern, then ";".
            Assert.Contains(" J1\t100.5\t1.5\t\t;", lines);
            Assert.Contains(" P1\tJ1\tJ2\t100.25\t200\t0.0015\t0\tOpen\t;", lines);
            Assert.Contains(" J2\t100\t0.75", lines);
            Assert.Contains(" P1\t50.5\t0.5", lines);
            // DIMENSIONS spans the node coordinates: x from 0.25 to 100 and y from 0 to 0.75.
            Assert.Contains(lines, l => l.StartsWith("DIMENSIONS\t0.25\t0\t100\t0.75"));
        }

        [Fact]
        public void TaggedLinesAnd3DPolylinesExportToEpanet()
        {
            // A1 is a 3D polyline tagged T1, A2 a line, and A3 a plan polyline whose end at (0.05,
            // 0.05) is expected to join the junction at (0,0).
            string dwg = TestHost.Drawing("w-cad.json", @"{ ""entities"": [
  {""handle"":""A1"",""type"":""POLYLINE"",""vertices"":[[0,0,100],[10,0,99],[10,10,98]],""xdata"":[[""Caldaria"",[1000,""T1""]]]},
  {""handle"":""A2"",""type"":""LINE"",""StartPoint"":[10,10,0],""EndPoint"":[0,10,0]},
  {""handle"":""A3"",""type"":""LWPOLYLINE"",""vertices"":[[0,10],[-5,5],[0.05,0.05]]} ] }");
            string inp = P("cad.inp"), saved = P("cad-saved.json");
            // Diameter and roughness go to every entity, material only to handles A1 and A2. The
            // first export gets an empty path and fails; the second writes the file.
            string output = Run("TCAZ_EPANET_ADD_INFO_MODEL\nDiámetro\n150\nALL\nTCAZ_EPANET_ADD_INFO_MODEL\nRugosidad\n0.0015\nALL\n" +
                "TCAZ_EPANET_ADD_INFO_MODEL\nMaterial\nPVC RDE 21\nA1 A2\nSAVE " + saved + "\nTCAZ_CAD_TO_EPANET\nALL\n\nTCAZ_CAD_TO_EPANET\nALL\n" + inp, dwg);
            // The values are appended to A1's xdata after its ID as d=, r= and m= items.
            Assert.Equal("T1;d=150;r=0.0015;m=PVC RDE 21", (string)TestHost.Read(saved)["entities"][0]["xdata"][0][1][1]);
            Assert.Contains("\nEPANET no se pudo generar", output);
            string[] lines = File.ReadAllLines(inp);
            // Rows after the section and column headers, split on tabs; the first comparison
            // leaves out the length column, index 3.
            var pipes = lines.SkipWhile(l => l != "[PIPES]").Skip(2).TakeWhile(l => l != "").Select(l => l.Trim().Split('\t')).ToArray();
            // A3 got no material, so its description is empty.
            Assert.Equal(new[] { "N0-N1 N0 N1 150 0.0015 0 Open ;PVC RDE 21", "N1-N2 N1 N2 150 0.0015 0 Open ;PVC RDE 21", "N2-N0 N2 N0 150 0.0015 0 Open ;" },
                pipes.Select(p => string.Join(" ", p.Take(3).Concat(p.Skip(4)))));
            // Lengths along the geometry: the 3D polyline's slope counts.
            Assert.Equal(new[] { 2 * System.Math.Sqrt(101), 10, System.Math.Sqrt(50) + System.Math.Sqrt(5.05 * 5.05 + 4.95 * 4.95) }.Select(l => System.Math.Round(l, 9)),
                pipes.Select(p => System.Math.Round(double.Parse(p[3]), 9)));
            // The REACTIONS header occurs exactly once in the file.
            Assert.Single(lines, "[REACTIONS]");
            // Interior vertices only: (10,0) for A1 and (-5,5) for A3; the straight line has none.
            Assert.Equal(new[] { " N0-N1\t10\t0", " N2-N0\t-5\t5" }, lines.SkipWhile(l => l != "[VERTICES]").Skip(2).TakeWhile(l => l != ""));
        }

        [Fact]
        public void CadToEpanetExportsTwoPipesOnALockedLayerBetweenTheSameJunctionsWithPointDecimals()
        {
            // A user with a decimal-comma locale selects a line and a bent polyline, both from (0.5, 0) to (10.5, 0), on a locked layer.
            string dwg = TestHost.Drawing("w-cad-lock.json", @"{ ""layers"": [ {""name"":""0""}, {""name"":""RED"",""locked"":true} ], ""entities"": [
  {""handle"":""B1"",""type"":""LINE"",""Layer"":""RED"",""StartPoint"":[0.5,0,0],""EndPoint"":[10.5,0,0],""xdata"":[[""Caldaria"",[1000,""T1;d=150""]]]},
  {""handle"":""B2"",""type"":""LWPOLYLINE"",""Layer"":""RED"",""vertices"":[[0.5,0],[5.25,4],[10.5,0]]} ] }");
            string inp = P("cad-lock.inp");
            // Runs on the locked layer under es-CO; ALL selects both entities.
            Assert.Contains("Proceso terminado", TestHost.Run("TCAZ_CAD_TO_EPANET\nALL\n" + inp + "\nQUIT\n", dwg, "es-CO"));
            string[] lines = File.ReadAllLines(inp);
            string[] Section(string name) => lines.SkipWhile(l => l != name).Skip(2).TakeWhile(l => l != "").ToArray();
            // Both pipes join N0 and N1, and the second gets "-2" added to its ID. The line is 10
            // long with d=150 from its xdata. The polyline is √(4.75² + 4²) + √(5.25² + 4²),
            // written with a decimal point.
            Assert.Equal(new[] { " N0-N1\tN0\tN1\t10\t150\t0\t0\tOpen\t;", " N0-N1-2\tN0\tN1\t" + (System.Math.Sqrt(4.75 * 4.75 + 16) + System.Math.Sqrt(5.25 * 5.25 + 16)).ToString(CultureInfo.InvariantCulture) + "\t0\t0\t0\tOpen\t;" }, Section("[PIPES]"));
            // The junction coordinates keep 0.5 with a decimal point.
            Assert.Equal(new[] { " N0\t0.5\t0", " N1\t10.5\t0" }, Section("[COORDINATES]"));
            // Only the polyline's bend at (5.25, 4) is listed.
            Assert.Equal(new[] { " N0-N1-2\t5.25\t4" }, Section("[VERTICES]"));
        }
    }
}
