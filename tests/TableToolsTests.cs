/*
 * Tests each table and drawing command through the host, the way a user would drive it. Each test
 * sends a typed script against the shared fixture drawing, saves the result and reads the saved
 * entities back as JSON. Some tests also open the Excel workbooks the commands write, or read a
 * stored setting. Run overwrites the shared output field, so assertions on output always refer to
 * the latest Run. Helper filters separate entities the commands drew from the fixture's own.
 */
using System;
using System.Linq;
using Caldaria.Toolcaz.UTILS;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Toolcaz.Tests
{
    // Tables and drawing tools (issue 11), each run in the host as its user does.
    public class TableToolsTests
    {
        /// <summary>
        /// Fixture handles have set roles. A1 is a text and A2 an attribute definition. A3 inserts
        /// CRUZ with xdata from two apps, and A4 and A5 both carry Caldaria xdata. A6 is a
        /// coordinate table whose values are wrapped in a width-factor code, and A7 holds the same
        /// values without the wrapper. Thousands are grouped with spaces.
        /// </summary>
        const string Dwg = @"{ ""layers"": [ {""name"":""0""}, {""name"":""TCAZ"",""color"":3} ], ""linetypes"": [""Continuous""],
          ""blocks"": [ {""name"":""CRUZ"",""entities"":[ {""type"":""ATTDEF"",""Tag"":""ESTE"",""Position"":[1,1,0]}, {""type"":""ATTDEF"",""Tag"":""NORTE"",""Position"":[1,-1,0]} ]} ],
          ""entities"": [
            {""handle"":""A1"",""type"":""TEXT"",""TextString"":""t"",""Position"":[0,0,0]},
            {""handle"":""A2"",""type"":""ATTDEF"",""Tag"":""T"",""Position"":[5,0,0]},
            {""handle"":""A3"",""type"":""INSERT"",""block"":""CRUZ"",""Position"":[9,0,0],""attributes"":[{""Tag"":""ESTE"",""TextString"":""1 E""},{""Tag"":""NORTE"",""TextString"":""2 N""}],
             ""xdata"":[[""Caldaria"",[1000,""CruceCoord""]],[""OTRA"",[1040,2.5]]]},
            {""handle"":""A4"",""type"":""LINE"",""StartPoint"":[0,0,0],""EndPoint"":[1,1,0],""xdata"":[[""Caldaria"",[1000,""x""]]]},
            {""handle"":""A5"",""type"":""CIRCLE"",""Center"":[0,0,0],""Radius"":1,""xdata"":[[""Caldaria"",[1000,""x""]]]},
            {""handle"":""A6"",""type"":""ACAD_TABLE"",""cells"":[[""T"","""",""""],[""ID"",""X"",""Y""],[""C1"",""{\\W0.8;919 021.42}"",""{\\W0.8;1 363 646.10}""]]},
            {""handle"":""A7"",""type"":""ACAD_TABLE"",""cells"":[[""T"","""",""""],[""ID"",""X"",""Y""],[""C2"",""919 021.42"",""1 363 646.10""]]} ] }";

        /// <summary>
        /// This holds the console text of the most recent Run only.
        /// </summary>
        string output;

        /// <summary>
        /// Each call saves to a fresh GUID-named file, so several runs in one test never read a
        /// previous result. SAVE and QUIT are appended after the script.
        /// </summary>
        JArray Run(string script)
        {
            string saved = TestHost.Path_(Guid.NewGuid().ToString("N") + ".json");
            output = TestHost.Run(script + "\nSAVE " + saved + "\nQUIT\n", TestHost.Drawing("tools.json", Dwg));
            return (JArray)TestHost.Read(saved)["entities"];
        }

        /// <summary>
        /// Only entities on layer TCAZ are kept. The fixture's entities declare no layer, so this
        /// picks out what the commands drew.
        /// </summary>
        static JToken[] Drawn(JArray e, string type) => e.Where(x => (string)x["type"] == type && (string)x["Layer"] == "TCAZ").ToArray();
        /// <summary>
        /// Single throws unless exactly one entity has the handle.
        /// </summary>
        static JToken Handle(JArray e, string h) => e.Single(x => (string)x["handle"] == h);

        [Fact]
        public void TemplateWritesHelpSettingsAndValues()
        {
            TestHost.Session(false);
            string xlsx = TestHost.Path_("tt.xlsx");
            // The script answers the template command's prompt with the workbook path.
            Run("TCAZ_TTEMPLATE\n" + xlsx);
            Assert.Contains("Plantilla de excel creada sin problemas", output);
            using (var wb = new XLWorkbook(xlsx))
            {
                Assert.Equal(new[] { "HELP", "TABLE_SETTINGS", "TABLE_VALUES" }, wb.Worksheets.Select(w => w.Name));
                Assert.Equal(10, wb.Worksheet("HELP").LastRowUsed().RowNumber());
                var s = wb.Worksheet("TABLE_SETTINGS");
                // Column 1 of rows 1 to 5 must read the property names in this order.
                Assert.Equal(new[] { "PROPERTY", "TITLE", "FORMAT", "COLUMN_WIDTH", "WIDTH_FACTOR" }, Enumerable.Range(1, 5).Select(r => s.Cell(r, 1).GetString()));
                Assert.Equal("### ### ##0.00", s.Cell(3, 3).GetString());
                Assert.Equal(15, wb.Worksheet("TABLE_VALUES").LastRowUsed().RowNumber());
            }
        }

        [Fact]
        public void TableDrawsOneTablePerPlaneAfterReportingAMissingLayer()
        {
            TestHost.Session();
            string xlsx = TestHost.Path_("table.xlsx");
            Run("TCAZ_TTEMPLATE\n" + xlsx);
            // A count above 32767 in the INTEGER column.
            using (var wb = new XLWorkbook(xlsx)) { wb.Worksheet("TABLE_VALUES").RowsUsed().First(r => r.Cell(2).GetString() == "C58").Cell(6).SetValue("40000"); wb.Save(); }
            // The first "Dibujar tabla" runs while the layer is still NOEXISTE and should only
            // report it. The fields are then corrected and saved, and a second draw is given the
            // workbook and the insertion point 100,200.
            var e = Run("TCAZ_TABLE\ntbxTableLayer=NOEXISTE\nDibujar tabla\ntbxTableLayer=TCAZ\ntbxTableNumCol=5\n" +
                        "tbxTable_DrawPlane=1-2\ntbxTableHText=2.5\ntbxTableWFactor=0.9\ntbxTableTitle=CUADRO\nGuardar settings\nDibujar tabla\n" + xlsx + "\n100,200");
            Assert.Contains("* El layer NOEXISTE.", output);
            // "Guardar settings" must have persisted the title under the key TableTitle.
            Assert.Equal("CUADRO", ClassLicenseToolcaz.GetKeyRegistryWin("TableTitle"));

            var t = Drawn(e, "ACAD_TABLE");
            // Plane range 1-2 yields one table per plane.
            Assert.Equal(2, t.Length);
            Assert.Equal(new[] { 100.0, 200, 0 }, t[0]["Position"].ToObject<double[]>());
            Assert.Equal(new[] { 255.0, 200, 0 }, t[1]["Position"].ToObject<double[]>()); // 100 + width 135 + 20
            // These widths sum to 135, the width used for the second table's offset.
            Assert.Equal(new[] { 12.5, 37.5, 37.5, 25, 22.5 }, t[0]["columnWidths"].ToObject<double[]>());
            Assert.Equal(new[] { 7, 8 }, t.Select(x => x["cells"].Count()));
            Assert.Equal("{\\W0.9;CUADRO}", (string)t[0]["cells"][0][0]);
            Assert.Equal("{\\W0.9;COORDENADA X}", (string)t[0]["cells"][1][1]);
            var row = t[1]["cells"][2].Select(c => (string)c).ToArray();
            // Column 1 is skipped. The row keeps the 40000 count as written, and each cell keeps
            // its own width-factor wrapper.
            Assert.Equal(new[] { "{\\W1;C58}", "{\\W0.8;1 363 610.15}", "{\\W1;20.88}", "{\\W1;40000}" }, row.Where((c, i) => i != 1));
            Assert.Equal("Tabla TOOLCAZ", (string)t[1]["xdata"][0][1][1]);
        }

        [Fact]
        public void TableWithoutTitleRowKeepsEmptyHeadersAndDraws()
        {
            TestHost.Session();
            string xlsx = TestHost.Path_("notitle.xlsx");
            Run("TCAZ_TTEMPLATE\n" + xlsx);
            // Deleting settings row 2, the TITLE row, moves the later rows up by one.
            using (var wb = new XLWorkbook(xlsx)) { wb.Worksheet("TABLE_SETTINGS").Row(2).Delete(); wb.Save(); }
            var t = Drawn(Run("TCAZ_TABLE\ntbxTableLayer=TCAZ\ntbxTableNumCol=5\ntbxTable_DrawPlane=1\ntbxTableHText=2.5\ntbxTableWFactor=0.9\n" +
                              "tbxTableTitle=CUADRO\nDibujar tabla\n" + xlsx + "\n100,200"), "ACAD_TABLE").Single();
            // The header cell is still emitted, empty, with the title's 0.9 width factor.
            Assert.Equal("{\\W0.9;}", (string)t["cells"][1][0]);
            Assert.Equal("{\\W1;C45}", (string)t["cells"][2][0]);
        }

        [Fact]
        public void TableUpdateShiftsEastAndNorthColumns()
        {
            // East shift 10 and north shift -5.5 applied to A6: 919021.42 + 10 = 919031.42 and
            // 1363646.10 - 5.5 = 1363640.60.
            var t = Handle(Run("TCAZ_TABLE_UPDATE_XY\n10\n-5.5\nA6"), "A6")["cells"];
            Assert.Equal("X", (string)t[1][1]);
            // Spaces are stripped before comparing, so only the digits of the shifted X are
            // checked, not its grouping.
            Assert.Equal("{\\W0.8;919031.42}", ((string)t[2][1]).Replace(" ", ""));
            Assert.Equal("{\\W0.8;1 363 640.60}", (string)t[2][2]);
        }

        [Fact]
        public void TableUpdateRefusingOneSelectedTableLeavesEveryTableAsItWas()
        {
            // A7's cells lack the width-factor wrapper. Selecting it with A6 must reject the whole
            // command.
            var e = Run("TCAZ_TABLE_UPDATE_XY\n10\n-5.5\nA6 A7");
            Assert.Contains("Tabla seleccionada no válida", output);
            // A6 keeps its original values, so no table is changed before every selected one is
            // accepted.
            Assert.Equal("{\\W0.8;919 021.42}", (string)Handle(e, "A6")["cells"][2][1]);
            Assert.Equal("{\\W0.8;1 363 646.10}", (string)Handle(e, "A6")["cells"][2][2]);
        }

        [Fact]
        public void GridConfigKeptAndGridDrawnAroundSnappedPoint()
        {
            TestHost.Session(false);
            // Box 100 with two boxes around 1234.6,5678.2 gives a span of 1200–1400 east and
            // 5700–5900 north.
            var e = Run("TCAZ_GRID_XY_CONFIG\ntxbGridXY_Layer=TCAZ\ntxbGridXY_HText=2\ntxbGridXY_WidthFactor=0.8\ntxbGridXY_Box=100\ntxbGridXY_NumBox=2\n" +
                        "txbGridXY_Format=0\ntxbGridXY_PrefixX=E=\ntxbGridXY_PrefixY=N=\nGuardar settings\nTCAZ_GRID_XY\n1234.6,5678.2");
            var lines = Drawn(e, "LWPOLYLINE");
            // Three lines each way make six polylines. Twelve texts give six distinct labels, each
            // appearing twice.
            Assert.Equal(6, lines.Length);
            Assert.Equal(new[] { 1200.0, 5700, 1400, 5700 }, lines[0]["vertices"].SelectMany(v => v.ToObject<double[]>()));
            var texts = Drawn(e, "TEXT");
            Assert.Equal(12, texts.Length);
            Assert.Equal(new[] { "E=1200", "E=1300", "E=1400", "N=5700", "N=5800", "N=5900" }, texts.Select(x => (string)x["TextString"]).Distinct().OrderBy(s => s));
            Assert.All(texts, x => Assert.Equal(0.8, (double)x["WidthFactor"]));
        }

        [Fact]
        public void CrossConfigKeptAndCrossLabelledWithFormatKeyword()
        {
            TestHost.Session(false);
            // The second TCAZ_CROSS_XY gets an empty answer to its point prompt, so only one cross
            // is drawn.
            var e = Run("TCAZ_CROSS_XY_CONFIG\ntxbCrossXY_Name=CRUZ\ntxbCrossXY_Layer=TCAZ\ntxbCrossXY_Scale=2\ntxbCrossXY_WidthFactor=0.7\n" +
                        "txbCrossXY_Format=INTEGER\nGuardar settings\nTCAZ_CROSS_XY\n1234.6,5678.2\nTCAZ_CROSS_XY\n");
            Assert.DoesNotContain("; error", output);   // Escape at the second point cancels cleanly
            var c = Drawn(e, "INSERT").Single();
            // With INTEGER format, 1234.6,5678.2 lands at 1240,5680, and the attributes show those
            // values.
            Assert.Equal(new[] { 1240.0, 5680, 0 }, c["Position"].ToObject<double[]>());
            Assert.Equal(new[] { 2.0, 2, 2 }, c["ScaleFactors"].ToObject<double[]>());
            Assert.Equal(new[] { "1240 E", "5680 N" }, c["attributes"].Select(a => (string)a["TextString"]));
            Assert.All(c["attributes"], a => Assert.Equal(0.7, (double)a["WidthFactor"]));
            // This is the same app and tag that fixture A3 carries.
            Assert.Equal("CruceCoord", (string)c["xdata"][0][1][1]);
        }

        [Fact]
        public void TextWidthFactorRefusesOutOfRangeThenSetsTextsAndAttributes()
        {
            TestHost.Session(false);
            // A factor of 1.5 is outside 0 to 1 and is rejected. The command is then rerun with
            // 0.75 on every entity.
            var e = Run("TCAZ_TEXT_WFACTOR\n1.5\nTCAZ_TEXT_WFACTOR\n0.75\nALL");
            Assert.Contains("[Mensaje] Error: Debe digitar un factor de compresión entre 0 y 1", output);
            Assert.Equal(0.75, (double)Handle(e, "A1")["WidthFactor"]);
            Assert.Equal(0.75, (double)Handle(e, "A2")["WidthFactor"]);
            // The change reaches the attributes inside an insert, not only top-level texts.
            Assert.All(Handle(e, "A3")["attributes"], a => Assert.Equal(0.75, (double)a["WidthFactor"]));
        }

        [Fact]
        public void RemoveXDataClearsEveryAppOnLinesAndBlocksOnly()
        {
            TestHost.Session(false);
            var e = Run("TCAZ_REMOVE_XDATA\nALL");
            // A3 loses both apps, OTRA included. The circle A5 is selected too but keeps its
            // xdata.
            Assert.Null(Handle(e, "A3")["xdata"]);
            Assert.Null(Handle(e, "A4")["xdata"]);
            Assert.NotNull(Handle(e, "A5")["xdata"]);
        }

        [Fact]
        public void DmsKeepsWholeDegreesAndSecondsFromTheAngle()
        {
            // 0.6° = 36'. Also 0.5125° = 30.75' = 30'45". And 0.99999° = 59.9994', whose seconds
            // round to 60 and carry into 11°00'00".
            Assert.Equal("10°36'00\"", ClassUtility.Utilities.DMS(10.6));
            Assert.Equal("10°30'45\"", ClassUtility.Utilities.DMS(10.5125));
            Assert.Equal("11°00'00\"", ClassUtility.Utilities.DMS(10.99999));
        }
    }
}
