/*
 * Drives the plug-in's topography commands through TestHost.Run on a workbook that samples the
 * plane z = x + 2y at nine grid points, then checks the drawings and files they produce against
 * that plane. Workbook builds the input with ClosedXML. Draw runs the triangulation and reads the
 * closed LWPOLYLINE rings back from the saved drawing. Key turns each triangle into an order-free
 * string, so the JSON and SQL exports can be compared with what was drawn. SqlRings parses the SQL
 * export and checks its elevations. Each test writes a session first, since the commands sit
 * behind the licence gate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Toolcaz.Tests
{
    /// <summary>
    /// ClassTopography's jobs through the host, behind the licence gate, on the plane z = x + 2y sampled on the
    /// 3×3 grid of spacing 10. No template command makes TOPOGRAPHY with INTERPOLATE alone: ClosedXML writes it.
    /// </summary>
    public class TopographyTests
    {
        /// <summary>
        /// Writes the values into row r from column 1 onward, one value per cell, in the order
        /// given.
        /// </summary>
        static void Row(IXLWorksheet ws, int r, params object[] v) { for (int c = 0; c < v.Length; c++) ws.Cell(r, c + 1).Value = v[c]; }

        /// <summary>
        /// Point i of 0..8 lies at x = step·(i/3), y = step·(i%3), with ELEVATION x + 2y. For step
        /// 10, i = 5 gives (10, 20, 50). Without elevation, column 4 is deleted and the book is
        /// saved under another name, so both workbooks can sit in the shared folder at once.
        /// </summary>
        static string Workbook(bool elevation = true, double step = 10)
        {
            string path = TestHost.Path_(elevation ? "topo.xlsx" : "topo-noz.xlsx");
            using (var wb = new XLWorkbook())
            {
                var topo = wb.AddWorksheet("TOPOGRAPHY");
                Row(topo, 1, "ID", "X_COORD", "Y_COORD", "ELEVATION");
                for (int i = 0; i < 9; i++) Row(topo, i + 2, "T" + i, step * (i / 3), step * (i % 3), step * (i / 3) + 2 * step * (i % 3));
                if (!elevation) topo.Column(4).Delete();
                // inside, inside, on an edge, on a survey point, outside
                var pts = wb.AddWorksheet("INTERPOLATE");
                Row(pts, 1, "ID", "X_COORD", "Y_COORD");
                // Expected plane values: P1 is 3 + 8 = 11, P2 is 12.5 + 32 = 44.5, P3 is 17, and
                // P4 is 50 on the survey point (10, 20). P5 at x = 25 lies past the grid's 0..20
                // extent.
                Row(pts, 2, "P1", 3, 4); Row(pts, 3, "P2", 12.5, 16); Row(pts, 4, "P3", 3, 7); Row(pts, 5, "P4", 10, 20); Row(pts, 6, "P5", 25, 5);
                wb.SaveAs(path);
            }
            return path;
        }

        // TCAZ_DELAUNAY_DRAW on the workbook, then the given lines; returns the triangles drawn (x,y of each vertex).
        static List<double[]> Draw(string then = "")
        {
            TestHost.Session();
            string dwg = TestHost.Path_("tin.json");
            // Each line answers one prompt: the command, the workbook path, any follow-up
            // commands, then SAVE, which writes the drawing so its entities can be read back as
            // JSON.
            string o = TestHost.Run("TCAZ_DELAUNAY_DRAW\n" + Workbook() + "\n" + then + "SAVE " + dwg + "\nQUIT\n");
            Assert.Contains("Proceso terminado", o);
            // Each ring's [x, y] vertices are flattened into one array, so a closed triangle gives
            // four vertices, eight numbers.
            return TestHost.Read(dwg)["entities"].Where(e => (string)e["type"] == "LWPOLYLINE")
                .Select(e => e["vertices"].SelectMany(v => v.ToObject<double[]>()).ToArray()).ToList();
        }

        // A triangle as a sorted "x y" key, whatever its vertex order.
        static string Key(IEnumerable<double> xy) =>
            string.Join("|", xy.Select((v, i) => (v, i)).GroupBy(p => p.i / 2, p => p.v).Select(g => string.Join(" ", g)).Take(3).OrderBy(s => s));

        [Fact]
        public void AddZPolylineSetsTypedElevationAndColour130OnLightweightPolylinesOnly()
        {
            TestHost.Session();
            string dwg = TestHost.Drawing("plines.json", "{\"entities\":[{\"type\":\"LWPOLYLINE\",\"vertices\":[[0,0],[5,5]]}," +
                "{\"type\":\"LWPOLYLINE\",\"vertices\":[[1,0],[9,2]]},{\"type\":\"LINE\",\"StartPoint\":[0,0,0],\"EndPoint\":[1,1,0]}]}");
            string saved = TestHost.Path_("plines-z.json");
            // Answers the elevation prompt with 123.5 and the selection with ALL, which takes the
            // LINE as well; the checks show that only the lightweight polylines change.
            TestHost.Run("TCAZ_ADD_Z_POLYLINE\n123.5\nALL\nSAVE " + saved + "\nQUIT\n", dwg);

            var e = TestHost.Read(saved)["entities"];
            Assert.All(e.Where(x => (string)x["type"] == "LWPOLYLINE"), p => { Assert.Equal(123.5, (double)p["Elevation"]); Assert.Equal(130, (int)p["ColorIndex"]); });
            // 256 is ByLayer, so the LINE keeps its colour.
            Assert.Equal(256, (int)e.Single(x => (string)x["type"] == "LINE")["ColorIndex"]);
        }

        [Fact]
        public void InterpolateGivesThePlaneInsideTheTinAndMinus9999Outside()
        {
            TestHost.Session();
            string txt = TestHost.Path_("INTERPOLATION.txt");
            // The third answer is the output text file. Blank lines are dropped before comparing,
            // and -9999 marks the point outside every triangle.
            TestHost.Run("TCAZ_DELAUNAY_INTERPOLATE\n" + Workbook() + "\n" + txt + "\nQUIT\n");
            Assert.Equal(new[] { "ID;X_COORD;Y_COORD;ELEVATION", "P1;3;4;11", "P2;12.5;16;44.5", "P3;3;7;17", "P4;10;20;50", "P5;25;5;-9999" },
                File.ReadAllLines(txt).Where(l => l != "").ToArray());
        }

        [Fact]
        public void DrawGivesEightClosedDelaunayTrianglesCoveringTheGridSquare()
        {
            var tris = Draw();
            // Four 10 × 10 squares, each split into two triangles, give 8; their areas must add up
            // to the 20 × 20 square, 400.
            Assert.Equal(8, tris.Count);
            double area = 0;
            foreach (var t in tris)
            {
                Assert.Equal(8, t.Length);
                Assert.Equal(t[0], t[6]); Assert.Equal(t[1], t[7]);   // closed ring
                double ax = t[0], ay = t[1], bx = t[2], by = t[3], cx = t[4], cy = t[5];
                // orient is twice the signed area of a-b-c, so half its absolute value is the
                // area; for (0,0), (10,0), (0,10) it is 100, an area of 50.
                double orient = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
                area += Math.Abs(orient) / 2;
                // circumcentre and radius; no grid point strictly inside
                double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
                // Circumcentre from the standard formula; d vanishes only for collinear vertices.
                double ux = ((ax * ax + ay * ay) * (by - cy) + (bx * bx + by * by) * (cy - ay) + (cx * cx + cy * cy) * (ay - by)) / d;
                double uy = ((ax * ax + ay * ay) * (cx - bx) + (bx * bx + by * by) * (ax - cx) + (cx * cx + cy * cy) * (bx - ax)) / d;
                double r = Math.Sqrt((ax - ux) * (ax - ux) + (ay - uy) * (ay - uy));
                // Empty-circle check over all nine grid points. A square's four corners are
                // cocircular, so a point exactly on the circle is expected; 1e-9 absorbs rounding.
                for (int i = 0; i < 9; i++)
                    Assert.True(Math.Sqrt(Math.Pow(10 * (i / 3) - ux, 2) + Math.Pow(10 * (i % 3) - uy, 2)) >= r - 1e-9);
            }
            // Compared to 9 decimal places.
            Assert.Equal(400, area, 9);
        }

        [Fact]
        public void JsonHoldsTheDrawnTrianglesWithThePlaneElevations()
        {
            string path = TestHost.Path_("TIN_JSON.json");
            // The JSON export runs in the same session after drawing. Both sides become sorted
            // triangle keys, so neither triangle order nor vertex rotation matters.
            var drawn = Draw("TCAZ_DELAUNAY_JSON\n" + Workbook() + "\n" + path + "\n").Select(Key).OrderBy(k => k);

            var json = JArray.Parse(File.ReadAllText(path));
            // Every stored vertex must carry z = x + 2y, the plane the workbook sampled.
            Assert.All(json.SelectMany(t => new[] { t["a"], t["b"], t["c"] }), p => Assert.Equal((double)p["x"] + 2 * (double)p["y"], (double)p["z"]));
            Assert.Equal(drawn, json.Select(t => Key(new[] { "a", "b", "c" }.SelectMany(v => new[] { (double)t[v]["x"], (double)t[v]["y"] }))).OrderBy(k => k));
        }

        [Fact]
        public void MysqlHoldsTheDrawnTrianglesOneInsertEach()
        {
            string path = TestHost.Path_("TIN_SQL.sql");
            // Same comparison as for the JSON export, with the rings parsed out of the SQL
            // inserts.
            var drawn = Draw("TCAZ_DELAUNAY_MYSQL\n" + Workbook() + "\n" + path + "\n").Select(Key).OrderBy(k => k);
            Assert.Equal(drawn, SqlRings(path).Select(Key).OrderBy(k => k));
        }

        // The rings of the SQL file's inserts, each checked to hold the plane elevations of its vertices.
        static List<double[]> SqlRings(string path)
        {
            // Each non-blank line must be one whole INSERT. Group 1 is the polygon's coordinate
            // list, and groups 2 to 4 are ZA, ZB and ZC.
            var rows = File.ReadAllLines(path).Where(l => l != "").Select(l => Regex.Match(l,
                @"^INSERT INTO `topo_tin` \(`TRIANGLE`,`ZA`,`ZB`,`ZC`\) VALUES\(GeomFromText\('POLYGON\(\((.*)\)\)', 0\),(.*),(.*),(.*)\);$")).ToList();
            Assert.All(rows, m => Assert.True(m.Success));
            // Splitting on both comma and space turns "x y,x y,…" into a flat x, y list, parsed
            // with the invariant culture.
            var rings = rows.Select(m => m.Groups[1].Value.Split(',', ' ').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray()).ToList();
            for (int i = 0; i < rows.Count; i++)
                for (int v = 0; v < 3; v++)
                    Assert.Equal(rings[i][2 * v] + 2 * rings[i][2 * v + 1], double.Parse(rows[i].Groups[2 + v].Value, CultureInfo.InvariantCulture));
            return rings;
        }

        [Fact]
        public void JsonAndMysqlWriteDecimalPointsForAUserWithADecimalComma()
        {
            TestHost.Session();
            // Step 2.5 puts fractional coordinates in the data, so the locale's decimal separator
            // would show in both outputs.
            string book = Workbook(step: 2.5), json = TestHost.Path_("TIN_JSON-es.json"), sql = TestHost.Path_("TIN_SQL-es.sql");
            // Both exports run in one session as a user with the es-CO culture; TestHost.Run
            // restores the culture afterwards.
            TestHost.Run("TCAZ_DELAUNAY_JSON\n" + book + "\n" + json + "\nTCAZ_DELAUNAY_MYSQL\n" + book + "\n" + sql + "\nQUIT\n", null, "es-CO");

            var tin = JArray.Parse(File.ReadAllText(json));
            Assert.Equal(8, tin.Count);
            Assert.All(tin.SelectMany(t => new[] { t["a"], t["b"], t["c"] }), p => Assert.Equal((double)p["x"] + 2 * (double)p["y"], (double)p["z"]));
            // Finding 2.5 among the vertices' x values shows the fractional coordinate came
            // through as 2.5.
            Assert.Contains(2.5, tin.Select(t => (double)t["a"]["x"]).Concat(tin.Select(t => (double)t["b"]["x"])));
            var rings = SqlRings(sql);
            Assert.Equal(8, rings.Count);
            Assert.Contains(2.5, rings.SelectMany(r => r));
        }

        [Fact]
        public void ElevationsTypedAsTextWithATypoGetTheReportNamingTheRow()
        {
            TestHost.Session();
            string book = Workbook();
            using (var wb = new XLWorkbook(book))
            {
                var topo = wb.Worksheet("TOPOGRAPHY");
                // Rewrites every ELEVATION cell as text. Row 4, point T2 at (0, 20) with elevation
                // 40, then gets "4O" with a letter O, the one value that is not a number.
                for (int r = 2; r <= 10; r++) topo.Cell(r, 4).SetValue(topo.Cell(r, 4).GetString());
                topo.Cell(4, 4).SetValue("4O");
                wb.Save();
            }
            string report = TestHost.Path_("Reporte_Toolcaz-texto.txt");
            // The third answer is the report's path, asked for once the workbook fails validation.
            string o = TestHost.Run("TCAZ_DELAUNAY_JSON\n" + book + "\n" + report + "\nQUIT\n");
            Assert.Contains("Error en la estructura del archivo de Excel", o);
            Assert.Contains("Fila 4 -> ELEVATION no es del tipo double", File.ReadAllText(report));
        }

        [Fact]
        public void TopographyWithoutElevationGetsTheReportNamingIt()
        {
            TestHost.Session();
            string report = TestHost.Path_("Reporte_Toolcaz.txt");
            string o = TestHost.Run("TCAZ_DELAUNAY_JSON\n" + Workbook(false) + "\n" + report + "\nQUIT\n");
            Assert.Contains("Error en la estructura del archivo de Excel", o);
            // Carriage returns are dropped, so the check holds with either line ending.
            Assert.Contains("COLUMNAS FALTANTES EN EXCEL ------------\nHoja [TOPOGRAPHY]:\n *ELEVATION", File.ReadAllText(report).Replace("\r", ""));
        }
    }
}
