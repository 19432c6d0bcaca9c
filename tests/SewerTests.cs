/*
 * Runs the sewer commands from end to end through TestHost with scripted answers. Template
 * commands create workbooks, Fill appends rows to their sheets, and the tests then run the
 * sequence profile, plan, profile, SWMM export and SWMM conversion commands. Results are read back
 * from workbooks with Rows and Sheet, from drawings saved as JSON, or from the .inp text. Some
 * tests chain two commands in one run, and two run the host under a comma-decimal culture to check
 * decimal points in the files.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace Toolcaz.Tests
{
    /// <summary>Sewer jobs through the host: templates, sequence profiles, the SWMM export and its conversion back.</summary>
    public class SewerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with a stored session
        /// that passes the licence gate.
        /// </summary>
        public SewerTests() { TestHost.Session(); }

        // Types a command and its answers, one a line, and leaves the host.
        static string Run(params string[] lines) => TestHost.Run(string.Join("\n", lines) + "\nQUIT\n");

        // Appends rows to a sheet (the book and sheet are created, with the header, when missing).
        static void Fill(string book, string sheet, string header, params string[] rows)
        {
            // Opens the book if it exists and starts a new one otherwise; SaveAs writes it back to
            // the same path.
            using (var wb = File.Exists(book) ? new XLWorkbook(book) : new XLWorkbook())
            {
                // The header is only used when the sheet is new, so passing null works only for
                // sheets the template already created.
                if (!wb.Worksheets.TryGetWorksheet(sheet, out IXLWorksheet ws))
                {
                    ws = wb.AddWorksheet(sheet);
                    ws.Cell(1, 1).InsertData(new[] { header.Split(',') });
                }
                // Rows go below the last used row; on a new sheet that is row 2, under the header
                // just written.
                int r = (ws.LastRowUsed()?.RowNumber() ?? 0) + 1;
                foreach (string row in rows)
                {
                    // Fields are split at commas, so a value cannot contain one. Empty fields
                    // leave the cell blank and numeric text is stored as a double:
                    // "MH1,0,0,10,8,MH,RED,MH1" gives four numbers between the text cells.
                    string[] v = row.Split(',');
                    for (int c = 0; c < v.Length; c++)
                        if (v[c] != "") { if (double.TryParse(v[c], out double d)) ws.Cell(r, c + 1).Value = d; else ws.Cell(r, c + 1).Value = v[c]; }
                    r++;
                }
                wb.SaveAs(book);
            }
        }

        /// <summary>
        /// Every row of the used range is returned as strings, header first; blank cells inside the
        /// range come back as "".
        /// </summary>
        static string[][] Rows(string book, string sheet)
        {
            using (var wb = new XLWorkbook(book))
                return wb.Worksheet(sheet).RangeUsed().Rows().Select(r => r.Cells().Select(c => c.GetString()).ToArray()).ToArray();
        }

        /// <summary>
        /// Joins cells with ';' and rows with newlines, for exact comparison of a whole sheet.
        /// </summary>
        static string Sheet(string book, string sheet) => string.Join("\n", Rows(book, sheet).Select(r => string.Join(";", r)));

        // A drawn point as "x y", rounded.
        static string XY(Newtonsoft.Json.Linq.JToken p) => System.Math.Round((double)p[0], 6) + " " + System.Math.Round((double)p[1], 6);

        [Fact]
        public void SewerTemplateMakesTheWorkbook()
        {
            string book = TestHost.Path_("sewer.xlsx");
            string output = Run("TCAZ_STEMPLATE", book);
            Assert.Contains("[Mensaje] Plantilla alcantarillado: Plantilla de excel creada sin problemas", output);
            using (var wb = new XLWorkbook(book))
                Assert.Equal(new[] { "HELP", "BLOCKS", "POLYLINES", "VERTICES", "ELEV_INVERT", "PROFILE", "PROFILE_SETTINGS", "TOPOGRAPHY", "CROSSINGS" }, wb.Worksheets.Select(w => w.Name));
            Assert.Equal(new[] { "ROW_PROPERTY", "TITLE", "ORIENTATION", "FIELDS", "FORMAT", "ROW_HEIGHT", "WIDTH_FACTOR" }, Rows(book, "PROFILE_SETTINGS").Select(r => r[0]));
        }

        [Fact]
        public void SequenceTemplateFeedsSequenceProfiles()
        {
            string book = TestHost.Path_("seq.xlsx"), result = TestHost.Path_("seq-out.xlsx");
            // P-190 and MH183, which the results list, come from this template book; Fill adds
            // only the new rows.
            Run("TCAZ_SSQPROF_TEMP", book);
            Fill(book, "SEQ_BLOCKS", null, "MH184", "MH185");
            // P-190 and P-192 both reach MH183; P-191 carries on to MH184
            Fill(book, "SEQ_POLYLINES", null, "P-191,MH183,MH184,37.5,37.2,30,300", "P-192,MH185,MH183,37.9,37.7,10,200");
            // The second answer is the output workbook the results are read from.
            string output = Run("TCAZ_SSEQPROFILE", book, result);
            Assert.Contains("Proceso terminado!!!", output);
            // The first row is the header, and each link that reaches MH183 is named a forced
            // start.
            Assert.Equal(new[] { "ID OBSERVATION", "P-190 Arranque obligado", "P-192 Arranque obligado" }, Rows(result, "START_LINK").Select(r => r[0] + " " + r[2]));
            // P-191 appears under both profiles because both P-190 and P-192 feed MH183; the
            // optimized sheet keeps it only in profile 1.
            Assert.Equal("ID;PROFILE\nP-190;1\nP-191;1\nP-192;2\nP-191;2", Sheet(result, "PROFILE_FULL"));
            Assert.Equal("ID;PROFILE\nP-190;1\nP-191;1\nP-192;2", Sheet(result, "PROFILE_OPTIMIZED"));
        }

        [Fact]
        public void SequenceProfilesEndARunThatClosesALoop()
        {
            string book = TestHost.Path_("seq-loop.xlsx"), result = TestHost.Path_("seq-loop-out.xlsx");
            Run("TCAZ_SSQPROF_TEMP", book);
            // P-193, P-194 and P-195 go round MH184, MH186, MH187 and back to MH184
            Fill(book, "SEQ_BLOCKS", null, "MH184", "MH186", "MH187");
            Fill(book, "SEQ_POLYLINES", null, "P-191,MH183,MH184,37.5,37.2,30,300", "P-193,MH184,MH186,37.1,37,10,300",
                "P-194,MH186,MH187,36.9,36.8,10,300", "P-195,MH187,MH184,36.7,36.6,10,300");
            string output = Run("TCAZ_SSEQPROFILE", book, result);
            Assert.Contains("Proceso terminado!!!", output);
            // Profile 1 follows P-190 and P-191 and then round the loop, stopping when P-195 comes
            // back to MH184; no second profile is made.
            Assert.Equal("ID;PROFILE\nP-190;1\nP-191;1\nP-193;1\nP-194;1\nP-195;1", Sheet(result, "PROFILE_FULL"));
        }

        [Fact]
        public void SequenceProfilesNameTheFileOfMissingManholes()
        {
            string book = TestHost.Path_("seq-missing.xlsx"), missing = TestHost.Path_("MHsFaltantes.txt");
            Run("TCAZ_SSQPROF_TEMP", book);
            // MH999 has no row in SEQ_BLOCKS.
            Fill(book, "SEQ_POLYLINES", null, "P-199,MH183,MH999,37.5,37.2,30,300");
            // Here the second answer is the path the missing-manhole list is written to.
            string output = Run("TCAZ_SSEQPROFILE", book, missing);
            Assert.Contains("[Mensaje] Error: Faltan bloques en la hoja SEQ_BLOCKS, verifique el archivo MHsFaltantes.txt", output);
            // The file holds just the missing ID.
            Assert.Equal("MH999", File.ReadAllText(missing).Trim());
        }

        [Fact]
        public void SewerFloorIn3DWithoutPolylinesPutsInvertLabelsOnTheLinksAndSizesCrossingBlocks()
        {
            string book = TestHost.Path_("floor.xlsx"), saved = TestHost.Path_("floor-saved.json");
            Run("TCAZ_STEMPLATE", book);
            // L1 runs right then L2 runs up: their TO labels are placed looking left and down
            Fill(book, "BLOCKS", null, "MH1,0,0,10,8,MH,RED,MH1", "MH2,100,0,9,7,MH,RED,MH2", "MH3,100,100,8,6,MH,RED,MH3");
            Fill(book, "POLYLINES", null, "L1,MH1,MH2,RED", "L2,MH2,MH3,RED");
            // The START_LINK field is empty, so neither link is a start link and only the plain
            // offset applies.
            Fill(book, "ELEV_INVERT", null, "L1,MH1,MH2,,8,7.5", "L2,MH2,MH3,,7,6.5");
            Fill(book, "CROSSINGS", null, "X1,L1,20,,,200,20,0,10,1,8,ACU 200");
            string dwg = TestHost.Drawing("floor.json", "{\"layers\":[{\"name\":\"RED\"},{\"name\":\"COTAS\"}],\"blocks\":[{\"name\":\"MH\",\"entities\":[{\"type\":\"ATTDEF\",\"Tag\":\"ID\",\"Prompt\":\"ID\",\"Position\":[0,0,0]}]},"
                + "{\"name\":\"COTA\",\"entities\":[{\"type\":\"ATTDEF\",\"Tag\":\"C\",\"Prompt\":\"C\",\"Position\":[0,0,0]}]},"
                + "{\"name\":\"CRUCE\",\"dynamicProperties\":[\"HorizontalLine\"],\"entities\":[{\"type\":\"ATTDEF\",\"Tag\":\"T\",\"Prompt\":\"T\",\"Position\":[0,0,0]}]}]}");
            // Polylines are off and 3D is on; the manhole scale is 2 while the crossing scale is 1
            // and its width factor 0.6. The trailing "" ends the script with a newline.
            TestHost.Run(string.Join("\n", "TCAZ_SFLOOR", "chkSBlocks=true", "txbSBlocks_Scale=2", "txbSBlocks_WidthFactor=0.8", "chkSBlocksMid=false", "txbSBlocksMid_Scale=1",
                "txbSBlocksMid_WidthFactor=1", "chkSPolylines=false", "chkSBlocksStart=false", "chkSBlocksEnd=false", "chk3D=true", "chkGralSetPropLayer=false",
                "chkSElevInvert=true", "txbSElevInvert_Name=COTA", "txbSElevInvert_Layer=COTAS", "txbSElevInvert_Scale=1", "txbSElevInvert_WidthFactor=1",
                "txbSElevInvert_Offset=10", "txbSElevInvert_Offset_StartLink=20", "chkSBlockCross=true", "txbSBlockCross_Name=CRUCE", "txbSBlockCross_Layer=COTAS",
                "txbSBlockCross_Scale=1", "txbSBlockCross_WidthFactor=0.6", "btnSewerFloorDraw", book, "SAVE " + saved, "QUIT", ""), dwg);
            var entities = TestHost.Read(saved)["entities"];
            // With chkSPolylines false the drawing has no POLYLINE entity.
            Assert.DoesNotContain(entities, e => (string)e["type"] == "POLYLINE");
            // The manhole positions take their elevation as z: 10, 9 and 8.
            Assert.Equal(new[] { "0,0,10", "100,0,9", "100,100,8" }, entities.Where(e => (string)e["Layer"] == "RED").Select(e => string.Join(",", e["Position"])));
            // Both labels sit 10 in from each end, because no link is a start link. L1 from (0,0)
            // to (100,0) gives 10 0 and 90 0, and L2 from (100,0) to (100,100) gives 100 10 and
            // 100 90.
            Assert.Equal(new[] { "10 0", "90 0", "100 10", "100 90" }, entities.Where(e => (string)e["Layer"] == "COTAS" && (string)e["block"] == "COTA").Select(e => XY(e["Position"])));
            // The crossing block takes the crossing scale and width factor, not the manholes'.
            var cross = entities.Single(e => (string)e["block"] == "CRUCE");
            // The scale is 1, from txbSBlockCross_Scale, not the manholes' 2.
            Assert.Equal(new[] { 1.0, 1, 1 }, cross["ScaleFactors"].ToObject<double[]>());
            Assert.Equal(0.6, (double)cross["attributes"][0]["WidthFactor"]);
        }

        [Fact]
        public void SewerProfileDrawsACrossingFromTheTemplateColumns()
        {
            string book = TestHost.Path_("prof.xlsx"), saved = TestHost.Path_("prof-saved.json");
            Run("TCAZ_STEMPLATE", book);
            // After the empty attribute column come the profile block PMH, its layer PERFIL and
            // its diameter 1.2.
            Fill(book, "BLOCKS", null, "MH1,0,0,102,100,MH,RED,,PMH,PERFIL,1.2", "MH2,30,40,101,99,MH,RED,,PMH,PERFIL,1.2");
            Fill(book, "PROFILE", null, "L1,MH1,MH2,1,1,1,TERRENO,TUBERIA,100,99.2,102,101,102,101,300,50,A,B,50,1.6,10,ASFALTO,300");
            // 20 m along L1 a 200 mm pipe crosses 1 m under a ground at 101.6
            Fill(book, "CROSSINGS", null, "X1,L1,20,CRU,TUBERIA,200,12,16,101.6,1,99.7,ACU 200");
            // Three points make one TIN triangle that covers both manholes.
            Fill(book, "TOPOGRAPHY", null, "T1,-10,-10,103", "T2,80,-10,101", "T3,-10,100,101");
            string dwg = ProfileDrawing("prof.json");
            // The TIN ground is not sampled here; the crossing is drawn.
            DrawProfile(book, dwg, saved, interpolation: false, step: "5", cross: true);
            var entities = TestHost.Read(saved)["entities"];
            // stations from x=40 (title column: 4 boxes), elevations 10 units a metre above 97 (lowest invert 99, less 2)
            Assert.Equal(new[] { "40 50", "60 46", "90 40" }, entities.Single(e => (string)e["Layer"] == "TERRENO")["vertices"].Select(XY));
            var cross = entities.Where(e => ((string)e["block"] ?? "").StartsWith("CRU")).ToList();
            // CRU at y 36 is 100.6, one metre under the 101.6 ground, and the info block sits 2
            // units higher.
            Assert.Equal(new[] { "CRU 60 36", "CRUINFO 60 38" }, cross.Select(e => e["block"] + " " + XY(e["Position"])));
            // The info block's single attribute takes the crossing row's last field.
            Assert.Equal("ACU 200", (string)cross[1]["attributes"][0]["TextString"]);
        }

        #region Sewer profile: the ground line sampled on the TIN

        // The profile drawing: layers, the manhole block with its Height, the crossing block and its info block.
        static string ProfileDrawing(string name) =>
            TestHost.Drawing(name, "{\"layers\":[{\"name\":\"PERFIL\"},{\"name\":\"TERRENO\"},{\"name\":\"TUBERIA\"},{\"name\":\"OTRAS\"}],\"blocks\":["
                + "{\"name\":\"PMH\",\"dynamicProperties\":[\"Height\"]},{\"name\":\"CRU\"},{\"name\":\"CRUINFO\",\"dynamicProperties\":[\"HorizontalLine\",\"SlopingLine\",\"AngleSlopingLine\"],"
                + "\"entities\":[{\"type\":\"ATTDEF\",\"Tag\":\"T\",\"Prompt\":\"T\",\"Position\":[0,0,0]}]}]}");

        // Runs TCAZ_SPROFILE on a book and a drawing, fills the form (ground from the TIN every step metres, crossings or not), saves the drawing.
        static void DrawProfile(string book, string dwg, string saved, bool interpolation, string step, bool cross) =>
            TestHost.Run(string.Join("\n", "TCAZ_SPROFILE", "txbSProfile_DrawPlane=1", "txbSProfile_Box=10", "txbSProfile_SpaceBetween=2", "txbSProfile_ProfileTableSpace=5",
                "chkSProfile_InterpolationDraw=" + (interpolation ? "true" : "false"), "txbSProfile_InterpolationDistance=" + step, "chkSProfile_Cross=" + (cross ? "true" : "false"), "txbSProfile_Cross_BckInfo=CRUINFO",
                "txbSProfile_Cross_BckInfoLayer=OTRAS", "txbSProfile_Cross_BckInfoScale=1", "txbSProfile_Cross_BckInfoWFactor=1", "txbSProfileAxis_BlockName=",
                "txbSProfileAxis_Layer=OTRAS", "chkGralSetPropLayer=false", "txbSProfileGrid_IntervalX=10", "txbSProfileGrid_IntervalX_Format=0+000",
                "txbSProfileGrid_IntervalY=1", "txbSProfileGrid_IntervalY_Format=DOUBLE", "txbSProfileGrid_Layer=OTRAS", "txbSProfileGrid_MarginTop=2",
                "txbSProfileGrid_MarginBottom=2", "txbSProfileGrid_HText=2", "txbSProfileGrid_TextLayer=OTRAS", "txbSProfileGrid_TextWidthFactor=1",
                "txbSProfileTable_Layer=OTRAS", "txbSProfileTable_HText=2", "txbSProfileTable_WidthMinCol=2", "txbSProfileTable_NumRows=7", "txbSProfileTable_WidthTitle=4",
                "txbSProfileBlockID_Name=", "txbSProfileBlockID_Layer=OTRAS", "txbSProfileBlockID_Scale=1", "txbSProfileBlockID_WidthFactor=1", "txbSProfileBlockInfo_Name=",
                "txbSProfileBlockInfo_Layer=OTRAS", "txbSProfileBlockInfo_Scale=1", "txbSProfileBlockInfo_WidthFactor=1", "btnSewerProfileDraw", book, "0,0", "SAVE " + saved, "QUIT", ""), dwg);

        [Fact]
        public void SewerProfileGroundLineKeepsItsSamplesAndStartOnShortLinks()
        {
            string book = TestHost.Path_("prof-interp.xlsx"), saved = TestHost.Path_("prof-interp-saved.json");
            Run("TCAZ_STEMPLATE", book);
            // L1 is 50 m long, L2 10 m in plan (12 m of pipe): with a 30 m step L1 gets one sample, L2 none
            Fill(book, "BLOCKS", null, "MH1,0,0,102,100,MH,RED,,PMH,PERFIL,1.2", "MH2,30,40,101,99,MH,RED,,PMH,PERFIL,1.2", "MH3,36,48,100.5,98.8,MH,RED,,PMH,PERFIL,1.2");
            Fill(book, "PROFILE", null, "L1,MH1,MH2,1,1,1,TERRENO,TUBERIA,100,99.2,102,101,102,101,300,50,A,B,50,1.6,10,ASFALTO,300",
                "L2,MH2,MH3,0,1,1,TERRENO,TUBERIA,99.1,98.9,101,100.5,101,100.5,300,12,B,C,62,2,10,ASFALTO,300");
            Fill(book, "TOPOGRAPHY", null, "T1,-10,-10,103", "T2,80,-10,101", "T3,-10,100,101");
            // The ground is sampled on the TIN every 30 m with crossings off.
            DrawProfile(book, ProfileDrawing("prof-interp.json"), saved, interpolation: true, step: "30", cross: false);
            // The vertical scale is y = 10 × (elevation − 96): MH1 at 102 gives 40 60, the sample
            // 30 m along gives 70 57.59596, and MH2 gives 90 50. L2 is shorter than the step, so
            // it gets no sample, starts at 90 50 and spans 12 units, its LENGTH, to MH3 at 100.5,
            // which gives 102 45.
            var ground = TestHost.Read(saved)["entities"].Where(e => (string)e["Layer"] == "TERRENO").Select(e => string.Join(";", e["vertices"].Select(XY)));
            // ground 10 units a metre above 96, each line ending on its TO manhole; the TIN gives 101.76 at 30 m along L1
            Assert.Equal(new[] { "40 60;70 57.59596;90 50", "90 50;102 45" }, ground);
        }

        #endregion

        // A SWMM workbook (no template makes one): MH1 starts two links, C1 and C2, so it is split in MH1_1 and MH1_2.
        static string SwmmBook(string name, bool conduits = true)
        {
            string book = TestHost.Path_(name);
            // Deleting first makes Fill create a new book, so every sheet gets the header passed
            // here.
            File.Delete(book);
            Fill(book, "SWMM_DEFAULTS", "SW_SECTION,SW_PARAMETER,SW_VALUE", "OPTIONS,FLOW_UNITS,LPS", "REPORT,INPUT,NO");
            Fill(book, "SWMM_JUNCTION", "ID,X_COORD,Y_COORD,INVERT_ELEV,MAX_DEPTH,INIT_DEPTH,S_DEPTH,A_PONDED,TAG,DESCRIPTION",
                "MH1,0,0,100,2,0,0,0", "MH2,50,0,99,2,0,0,0", "MH3,100,0,98,2,0,0,0,,Pozo 3");
            Fill(book, "SWMM_OUTFALL", "ID,X_COORD,Y_COORD,INVERT_ELEV,TYPE_OUTFALL,STAGE_DATA,TIDE_GATE,ROUTED_TO,TAG,DESCRIPTION", "OUT,150,0,97,FREE,,NO");
            // The divider and storage sheets hold only headers, so the export sees the sheets with
            // no rows.
            Fill(book, "SWMM_DIVIDER", "ID,X_COORD,Y_COORD,INVERT_ELEV,DIVERTED_LINK,TYPE_DIVIDER,PARAMETER_DIVIDER,WEIR_MIN_FLOW,WEIR_MAX_DEPTH,WEIR_COEFF,TAG,DESCRIPTION");
            Fill(book, "SWMM_STORAGE", "ID,X_COORD,Y_COORD,INVERT_ELEV,MAX_DEPTH,INIT_DEPTH,A_PONDED,EVAP_FACTOR,SUCTION_HEAD,CONDUCTIVITY,INIT_DEFICIT,STORAGE_CURVE,FUNCT_COEFF,FUNCT_EXP,FUNCT_CONST,TAB_NAME,TAG,DESCRIPTION");
            // Leaving out SWMM_CONDUIT sets up the missing-sheet case.
            if (conduits)
                Fill(book, "SWMM_CONDUIT", "ID,ID_FROM,ID_TO,START_LINK,LENGTH,ROUGHNESS,INVERT_FROM,INVERT_TO,ELEV_FROM,ELEV_TO,INIT_FLOW,MAX_FLOW,SHAPE,GEOMETRY_1,GEOMETRY_2,GEOMETRY_3,GEOMETRY_4,BARRELS,TAG,DESCRIPTION",
                    "C1,MH1,MH2,1,50,0.013,0,0,102,101,0,0,CIRCULAR,0.3,0,0,0,1", "C2,MH1,MH3,1,100,0.013,0,0,102,100,0,0,CIRCULAR,0.3,0,0,0,1",
                    "C3,MH2,MH3,0,50,0.013,0,0,101,100,0,0,CIRCULAR,0.3,0,0,0,1", "C4,MH3,OUT,0,50,0.013,0,0,100,99,0,0,CIRCULAR,0.4,0,0,0,1");
            // C1 and C2 both start at MH1 as start links, which leads the export to split MH1.
            Fill(book, "SWMM_STARTLINK", "ID_LINK,INFLOW_BASELINE,DWF_BASELINE,INFLOW_SCALE_FACTOR,INFLOW_BASELINE_PATT,INFLOW_TIMESERIES,DWF_BASELINE_PATT1,DWF_BASELINE_PATT2,DWF_BASELINE_PATT3,DWF_BASELINE_PATT4",
                "C1,1.5,0.5,1", "C2,2.5,0.7,1");
            Fill(book, "SWMM_PUMP", "ID,ID_FROM,ID_TO,CURVE,INIT_STATUS,STARTUP_DEPTH,SHUTOFF_DEPTH,TAG,DESCRIPTION");
            Fill(book, "SWMM_INFLOWS", "ID,BASELINE,BASELINE_PATT,TIMESERIES,SCALE_FACTOR", "MH2,3,,,1");
            Fill(book, "SWMM_DWF", "ID,BASELINE,BASELINE_PATT1,BASELINE_PATT2,BASELINE_PATT3,BASELINE_PATT4", "MH3,1");
            // C4 gets one interior vertex at (125,5).
            Fill(book, "VERTICES", "ID,INDEX_V,X_COORD,Y_COORD", "C4,1,125,5");
            return book;
        }

        [Fact]
        public void SwmmExportConvertsBackWithItsSplitManholes()
        {
            string book = SwmmBook("swmm.xlsx"), inp = TestHost.Path_("model.inp"), back = TestHost.Path_("back.xlsx");
            // One run chains the export and its conversion back; the .inp path answers both
            // commands.
            string output = Run("TCAZ_SWMM", book, inp, "TCAZ_SWMM_CONVERT_XLS", inp, back);
            Assert.Contains("[Mensaje] Estado: Proceso terminado", output);
            string[] lines = File.ReadAllLines(inp);
            // C1 leaves from MH1_2 and C2 from MH1_1; the fields are tab-separated with length 50
            // and roughness 0.013.
            Assert.Contains("C1\tMH1_2\tMH2\t50\t0.013\t0\t0\t0\t0", lines);
            Assert.Contains(lines, l => l.StartsWith("C2\tMH1_1\tMH3\t"));
            // Only ID, FROM and TO are compared, showing that the split names carry over into the
            // converted workbook.
            Assert.Equal("ID;ID_FROM;ID_TO\nC1;MH1_2;MH2\nC2;MH1_1;MH3\nC3;MH2;MH3\nC4;MH3;OUT",
                string.Join("\n", Rows(back, "POLYLINES").Select(r => string.Join(";", r.Take(3)))));
            // ID and INV_ELEVAT: the outfall keeps its invert
            Assert.Equal("MH2 99;MH3 98;MH1_1 100;MH1_2 100;OUT 97", string.Join(";", Rows(back, "BLOCKS").Skip(1).Select(r => r[0] + " " + r[10])));
        }

        [Fact]
        public void SwmmReportsAMissingSheet()
        {
            // The second answer is the report path, where the structure errors are written.
            string book = SwmmBook("no-conduit.xlsx", conduits: false), report = TestHost.Path_("report.txt");
            string output = Run("TCAZ_SWMM", book, report);
            Assert.Contains("[Mensaje] Error: Error en la estructura del archivo de Excel", output);
            Assert.Contains("SWMM_CONDUIT", File.ReadAllText(report));
        }

        #region Issue 23: sequences, SWMM export and its conversion back

        [Fact]
        public void SwmmConvertReadsPointDecimalsUnderACommaCulture()
        {
            string inp = TestHost.Path_("comma.inp"), back = TestHost.Path_("comma-back.xlsx");
            // The .inp is written by hand with point decimals.
            File.WriteAllText(inp, "[JUNCTIONS]\nMH1\t100.25\t2.5\t0\t0\t0\n\n[OUTFALLS]\nOUT\t98.5\tFREE\t\tNO\n\n"
                + "[CONDUITS]\nC1\tMH1\tOUT\t50.5\t0.013\t0.15\t0.25\t0\t0\n\n[XSECTIONS]\nC1\tCIRCULAR\t0.3\t0\t0\t0\t1\n\n"
                + "[COORDINATES]\nMH1\t10.5\t20.25\nOUT\t60.75\t20.25\n\n");
            // The third argument runs the host under es-CO, which uses a comma as its decimal
            // separator.
            string output = TestHost.Run("TCAZ_SWMM_CONVERT_XLS\n" + inp + "\n" + back + "\nQUIT\n", null, "es-CO");
            // This command reports "finalizado" rather than "terminado". The converted elevation
            // is invert plus maximum depth, 100.25 + 2.5 = 102.75; the outfall keeps 98.5 with
            // depth 0. These node elevations become C1's ELEV_FROM and ELEV_TO.
            Assert.Contains("Proceso finalizado!!!", output);
            // ID, X, Y, ELEVATION and, after the empty columns, INV_ELEVAT and MAX_DEPTH
            Assert.Equal("MH1 10.5 20.25 102.75 100.25 2.5;OUT 60.75 20.25 98.5 98.5 0",
                string.Join(";", Rows(back, "BLOCKS").Skip(1).Select(r => string.Join(" ", r[0], r[1], r[2], r[3], r[10], r[11]))));
            // ID, LENGTH, INV_FROM, INV_TO, DIAMETER, ELEV_FROM, ELEV_TO
            Assert.Equal("C1 50.5 0.15 0.25 0.3 102.75 98.5", string.Join(";", Rows(back, "POLYLINES").Skip(1).Select(r => string.Join(" ", r[0], r[11], r[12], r[13], r[14], r[15], r[16]))));
        }

        [Fact]
        public void SwmmReportsANonNumericJunctionValue()
        {
            string book = SwmmBook("abc.xlsx"), report = TestHost.Path_("abc-report.txt");
            // Row 3 is MH2 and column 4 is INVERT_ELEV, which now holds text.
            using (var wb = new XLWorkbook(book)) { wb.Worksheet("SWMM_JUNCTION").Cell(3, 4).Value = "abc"; wb.Save(); }
            string output = Run("TCAZ_SWMM", book, report);
            Assert.Contains("[Mensaje] Error: Error en la estructura del archivo de Excel", output);
            // The report names the sheet row of the bad cell.
            Assert.Contains("Fila 3 -> INVERT_ELEV no es del tipo double", File.ReadAllText(report));
        }

        [Fact]
        public void SwmmExportWritesPointDecimalsUnderACommaCulture()
        {
            string book = SwmmBook("swmm-comma.xlsx"), inp = TestHost.Path_("model-comma.inp");
            // MH4 adds a junction with decimal coordinates and depths for the culture check.
            Fill(book, "SWMM_JUNCTION", null, "MH4,12.5,7.25,96.5,1.75,0,0,0");
            string output = TestHost.Run("TCAZ_SWMM\n" + book + "\n" + inp + "\nQUIT\n", null, "es-CO");
            Assert.Contains("[Mensaje] Estado: Proceso terminado", output);
            string[] lines = File.ReadAllLines(inp);
            Assert.Contains("C1\tMH1_2\tMH2\t50\t0.013\t0\t0\t0\t0", lines);
            Assert.Contains(lines, l => l.StartsWith("C1\tCIRCULAR\t0.3\t"));
            // MH1_2's inflow comes from C1's SWMM_STARTLINK row, baseline 1.5, with "" written for
            // the empty time series.
            Assert.Contains("MH1_2\tFLOW\t\"\"\tFLOW\t1\t1\t1.5\t", lines);
            // The dry-weather line carries C1's 0.5 baseline with a point decimal.
            Assert.Contains(lines, l => l.StartsWith("MH1_2\tFLOW\t0.5\t"));
            // The DIMENSIONS line must also use point decimals, as in 7.25.
            Assert.Contains("DIMENSIONS\t0\t0\t100\t7.25", lines);
        }

        [Fact]
        public void SwmmExportKeepsAJunctionThatDrainsThroughAPump()
        {
            string book = SwmmBook("swmm-pump.xlsx"), inp = TestHost.Path_("model-pump.inp");
            // the wet well WW takes C5 from MH3 and leaves only through the pump P1
            Fill(book, "SWMM_JUNCTION", null, "WW,120,10,96,3,0,0,0");
            Fill(book, "SWMM_CONDUIT", null, "C5,MH3,WW,0,20,0.013,0,0,100,99,0,0,CIRCULAR,0.3,0,0,0,1");
            // P1 leaves WW for OUT, so WW has no outgoing conduit.
            Fill(book, "SWMM_PUMP", null, "P1,WW,OUT,*,ON,1,0");
            string output = Run("TCAZ_SWMM", book, inp);
            Assert.Contains("[Mensaje] Estado: Proceso terminado", output);
            string[] lines = File.ReadAllLines(inp);
            // The pump, the wet-well junction and its coordinates must all appear in the .inp.
            Assert.Contains("P1\tWW\tOUT\t*\tON\t1\t0", lines);
            Assert.Contains("WW\t96\t3\t0\t0\t0", lines);
            Assert.Contains("WW\t120\t10", lines);
        }

        #endregion
    }
}
