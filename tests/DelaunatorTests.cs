/*
 * Checks the triangulation that ClassTopography.CreateDelaunator builds from X/Y rows. For 300
 * random points from a fixed seed, each triangle read in the order first, third, second must turn
 * counter-clockwise and have no point strictly inside its circumcircle. Three collinear points
 * must make the call throw.
 */
using System;
using System.Data;
using Caldaria.Toolcaz.UTILS;
using Xunit;

namespace Toolcaz.Tests
{
    /// <summary>The TIN ClassTopography builds from TOPOGRAPHY rows (the DelaunatorSharp stand-in underneath).</summary>
    public class DelaunatorTests
    {
        static DataTable Topography(params double[] xy)
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "X_COORD", "Y_COORD", "ELEVATION" }) table.Columns.Add(column, typeof(double));
            for (int i = 0; i < xy.Length; i += 2) table.Rows.Add(xy[i], xy[i + 1], 100);
            return table;
        }

        [Fact]
        public void EveryCircumcircleIsEmpty()
        {
            Random random = new Random(7);
            double[] xy = new double[2 * 300];
            for (int i = 0; i < xy.Length; i++) xy[i] = Math.Round(random.NextDouble() * 1000, 3);
            var (tin, points, _) = new ClassTopography().CreateDelaunator(Topography(xy).Rows);

            // With n points and h of them on the hull, a triangulation has 2n − 2 − h triangles,
            // so 300 points give 598 − h, at least 500 while the hull has at most 98 points.
            Assert.True(tin.Triangles.Length >= 3 * 500);
            for (int t = 0; t < tin.Triangles.Length; t += 3)
            {
                // given clockwise (y up), as the package gives them; read here counter-clockwise
                var a = points[tin.Triangles[t]]; var b = points[tin.Triangles[t + 2]]; var c = points[tin.Triangles[t + 1]];
                Assert.True((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X) > 0);
                foreach (var d in points)
                {
                    double ax = a.X - d.X, ay = a.Y - d.Y, bx = b.X - d.X, by = b.Y - d.Y, cx = c.X - d.X, cy = c.Y - d.Y;
                    double inCircle = (ax * ax + ay * ay) * (bx * cy - cx * by) + (bx * bx + by * by) * (cx * ay - ax * cy) + (cx * cx + cy * cy) * (ax * by - bx * ay);
                    // The determinant is positive when d lies inside the circle through a, b, c
                    // taken counter-clockwise; the triangle's own vertices give zero, and 1e-6
                    // absorbs rounding.
                    Assert.True(inCircle <= 1e-6);
                }
            }
        }

        [Fact]
        public void CollinearPointsAreRefused()
        {
            Assert.ThrowsAny<Exception>(() => new ClassTopography().CreateDelaunator(Topography(0, 0, 5, 5, 10, 10).Rows));
        }
    }
}
