using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace Toolcaz.Tests
{
    /// <summary>Sewer jobs through the host: templates, sequence profiles, the SWMM export and its conversion back.</summary>
    public class SewerTests
    {
        public SewerTests() { TestHost.Session(); }

        // Types a command and its answers, one a line, and leaves the host.
        static string Run(params string[] lines) => TestHost.Run(string.Join("\n", lines) + "\nQUIT\n");

        // Appends rows to a sheet (the book and sheet are created, with the header, when missing).
        static void Fill(string book, string sheet, string header, params string[] rows)
        {
            using (var wb = File.Exists(book) ? new XLWorkbook(book) : new XLWorkbook())
            {
                if (!wb.Worksheets.TryGetWorksheet(sheet, out IXLWorksheet ws))
                {
                    ws = wb.AddWorksheet(sheet);
                    ws.Cell(1, 1).InsertData(new[] { header.Split(',') });
                }
                int r = (ws.LastRowUsed()?.RowNumber() ?? 0) + 1;
                foreach (string row in rows)
                {
                    string[] v = row.Split(',');
                    for (int c = 0; c < v.Length; c++)
                        if (v[c] != "") { if (double.TryParse(v[c], out double d)) ws.Cell(r, c + 1).Value = d; else ws.Cell(r, c + 1).Value = v[c]; }
                    r++;
                }
                wb.SaveAs(book);
            }
        }

        static string[][] Rows(string book, string sheet)
        {
            using (var wb = new XLWorkbook(book))
                return wb.Worksheet(sheet).RangeUsed().Rows().Select(r => r.Cells().Select(c => c.GetString()).ToArray()).ToArray();
        }

        static string Sheet(string book, string sheet) => string.Join("\n", Rows(book, sheet).Select(r => string.Join(";", r)));

        [Fact]
        public void SewerTemplateHasTheColumnsItsReadersRequire()
        {
            string book = TestHost.Path_("sewer.xlsx");
            string output = Run("TCAZ_STEMPLATE", book);
            Assert.Contains("[Mensaje] Plantilla alcantarillado: Plantilla de excel creada sin problemas", output);
            using (var wb = new XLWorkbook(book))
                Assert.Equal(new[] { "HELP", "BLOCKS", "POLYLINES", "VERTICES", "ELEV_INVERT", "PROFILE", "PROFILE_SETTINGS", "TOPOGRAPHY", "CROSSINGS" }, wb.Worksheets.Select(w => w.Name));
            Assert.Equal("ID;X_COORD;Y_COORD;ELEVATION;INV_ELEVAT;BCK_NAME;BCK_LAYER;BCK_ATTS;PROFILE_BKNAME;PROFILE_BKLAYER;PROFILE_BKDIAM_M", Sheet(book, "BLOCKS"));
            Assert.Contains("CROSS_ELEVATION", Sheet(book, "CROSSINGS"));
            Assert.Contains("INVERT_CROSS_PROFILE", Sheet(book, "CROSSINGS"));
            Assert.StartsWith("FIELDS;ELEV_FROM;ELEV_TO;INVERT_FROM;INVERT_TO", Rows(book, "PROFILE_SETTINGS")[3].Aggregate((a, b) => a + ";" + b));
        }

        [Fact]
        public void SequenceTemplateFeedsSequenceProfiles()
        {
            string book = TestHost.Path_("seq.xlsx"), result = TestHost.Path_("seq-out.xlsx");
            Run("TCAZ_SSQPROF_TEMP", book);
            Fill(book, "SEQ_BLOCKS", null, "MH184", "MH185");
            // P-190 and P-192 both reach MH183; P-191 carries on to MH184
            Fill(book, "SEQ_POLYLINES", null, "P-191,MH183,MH184,37.5,37.2,30,300", "P-192,MH185,MH183,37.9,37.7,10,200");
            string output = Run("TCAZ_SSEQPROFILE", book, result);
            Assert.Contains("Proceso terminado!!!", output);
            Assert.Equal("ID;INVERT_CALCULATE;OBSERVATION\nP-190;0;Arranque obligado\nP-192;0;Arranque obligado", Sheet(result, "START_LINK"));
            Assert.Equal("ID;PROFILE\nP-190;1\nP-191;1\nP-192;2\nP-191;2", Sheet(result, "PROFILE_FULL"));
            Assert.Equal("ID;PROFILE\nP-190;1\nP-191;1\nP-192;2", Sheet(result, "PROFILE_OPTIMIZED"));
        }

        // A SWMM workbook (no template makes one): MH1 starts two links, C1 and C2, so it is split in MH1_1 and MH1_2.
        static string SwmmBook(string name, bool conduits = true)
        {
            string book = TestHost.Path_(name);
            File.Delete(book);
            Fill(book, "SWMM_DEFAULTS", "SW_SECTION,SW_PARAMETER,SW_VALUE", "OPTIONS,FLOW_UNITS,LPS", "REPORT,INPUT,NO");
            Fill(book, "SWMM_JUNCTION", "ID,X_COORD,Y_COORD,INVERT_ELEV,MAX_DEPTH,INIT_DEPTH,S_DEPTH,A_PONDED,TAG,DESCRIPTION",
                "MH1,0,0,100,2,0,0,0", "MH2,50,0,99,2,0,0,0", "MH3,100,0,98,2,0,0,0,,Pozo 3");
            Fill(book, "SWMM_OUTFALL", "ID,X_COORD,Y_COORD,INVERT_ELEV,TYPE_OUTFALL,STAGE_DATA,TIDE_GATE,ROUTED_TO,TAG,DESCRIPTION", "OUT,150,0,97,FREE,,NO");
            Fill(book, "SWMM_DIVIDER", "ID,X_COORD,Y_COORD,INVERT_ELEV,DIVERTED_LINK,TYPE_DIVIDER,PARAMETER_DIVIDER,WEIR_MIN_FLOW,WEIR_MAX_DEPTH,WEIR_COEFF,TAG,DESCRIPTION");
            Fill(book, "SWMM_STORAGE", "ID,X_COORD,Y_COORD,INVERT_ELEV,MAX_DEPTH,INIT_DEPTH,A_PONDED,EVAP_FACTOR,SUCTION_HEAD,CONDUCTIVITY,INIT_DEFICIT,STORAGE_CURVE,FUNCT_COEFF,FUNCT_EXP,FUNCT_CONST,TAB_NAME,TAG,DESCRIPTION");
            if (conduits)
                Fill(book, "SWMM_CONDUIT", "ID,ID_FROM,ID_TO,START_LINK,LENGTH,ROUGHNESS,INVERT_FROM,INVERT_TO,ELEV_FROM,ELEV_TO,INIT_FLOW,MAX_FLOW,SHAPE,GEOMETRY_1,GEOMETRY_2,GEOMETRY_3,GEOMETRY_4,BARRELS,TAG,DESCRIPTION",
                    "C1,MH1,MH2,1,50,0.013,0,0,102,101,0,0,CIRCULAR,0.3,0,0,0,1", "C2,MH1,MH3,1,100,0.013,0,0,102,100,0,0,CIRCULAR,0.3,0,0,0,1",
                    "C3,MH2,MH3,0,50,0.013,0,0,101,100,0,0,CIRCULAR,0.3,0,0,0,1", "C4,MH3,OUT,0,50,0.013,0,0,100,99,0,0,CIRCULAR,0.4,0,0,0,1");
            Fill(book, "SWMM_STARTLINK", "ID_LINK,INFLOW_BASELINE,DWF_BASELINE,INFLOW_SCALE_FACTOR,INFLOW_BASELINE_PATT,INFLOW_TIMESERIES,DWF_BASELINE_PATT1,DWF_BASELINE_PATT2,DWF_BASELINE_PATT3,DWF_BASELINE_PATT4",
                "C1,1.5,0.5,1", "C2,2.5,0.7,1");
            Fill(book, "SWMM_PUMP", "ID,ID_FROM,ID_TO,CURVE,INIT_STATUS,STARTUP_DEPTH,SHUTOFF_DEPTH,TAG,DESCRIPTION");
            Fill(book, "SWMM_INFLOWS", "ID,BASELINE,BASELINE_PATT,TIMESERIES,SCALE_FACTOR", "MH2,3,,,1");
            Fill(book, "SWMM_DWF", "ID,BASELINE,BASELINE_PATT1,BASELINE_PATT2,BASELINE_PATT3,BASELINE_PATT4", "MH3,1");
            Fill(book, "VERTICES", "ID,INDEX_V,X_COORD,Y_COORD", "C4,1,125,5");
            return book;
        }

        [Fact]
        public void SwmmExportConvertsBackWithItsSplitManholes()
        {
            string book = SwmmBook("swmm.xlsx"), inp = TestHost.Path_("model.inp"), back = TestHost.Path_("back.xlsx");
            string output = Run("TCAZ_SWMM", book, inp, "TCAZ_SWMM_CONVERT_XLS", inp, back);
            Assert.Contains("[Mensaje] Estado: Proceso terminado", output);
            string[] lines = File.ReadAllLines(inp);
            Assert.Contains("C1\tMH1_2\tMH2\t50\t0.013\t0\t0\t0\t0", lines);
            Assert.Contains(lines, l => l.StartsWith("C2\tMH1_1\tMH3\t"));
            Assert.Equal("ID;ID_FROM;ID_TO\nC1;MH1_2;MH2\nC2;MH1_1;MH3\nC3;MH2;MH3\nC4;MH3;OUT",
                string.Join("\n", Rows(back, "POLYLINES").Select(r => string.Join(";", r.Take(3)))));
            Assert.Equal("MH2;MH3;MH1_1;MH1_2;OUT", string.Join(";", Rows(back, "BLOCKS").Skip(1).Select(r => r[0])));
        }

        [Fact]
        public void SwmmReportsAMissingSheet()
        {
            string book = SwmmBook("no-conduit.xlsx", conduits: false), report = TestHost.Path_("report.txt");
            string output = Run("TCAZ_SWMM", book, report);
            Assert.Contains("[Mensaje] Error: Error en la estructura del archivo de Excel", output);
            Assert.Contains("SWMM_CONDUIT", File.ReadAllText(report));
        }
    }
}
