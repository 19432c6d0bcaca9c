// Stand-in for the DelaunatorSharp package (IPoint, Point, Delaunator.Triangles), which is not
// served here. Only the members the plug-in calls. The triangulation is a real Delaunay
// triangulation: points are added in x order outside the hull built so far, and edges are flipped
// until every edge is locally Delaunay (Lawson).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DelaunatorSharp
{
    public interface IPoint
    {
        double X { get; }
        double Y { get; }
    }

    public struct Point : IPoint
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public class Delaunator
    {
        /// <summary>Three indices into the given points per triangle, clockwise with y up (as the package gives them).</summary>
        public int[] Triangles { get; }

        private readonly IPoint[] pts;
        private readonly List<int> tri = new List<int>();   // halfedge e runs from tri[e] to tri[Next(e)]
        private readonly List<int> twin = new List<int>();  // opposite halfedge, -1 on the hull
        private readonly int[] hullEdge;                    // hull halfedge starting at a vertex

        public Delaunator(IPoint[] points)
        {
            if (points == null || points.Length < 3)
                throw new ArgumentException("Se necesitan al menos 3 puntos para la triangulación");
            pts = points;
            hullEdge = new int[points.Length];

            // x order, duplicates dropped
            List<int> ids = new List<int>();
            foreach (int i in Enumerable.Range(0, points.Length).OrderBy(i => points[i].X).ThenBy(i => points[i].Y))
                if (ids.Count == 0 || points[i].X != points[ids[ids.Count - 1]].X || points[i].Y != points[ids[ids.Count - 1]].Y)
                    ids.Add(i);

            int k = 2;
            while (k < ids.Count && Collinear(ids[0], ids[1], ids[k])) k++;
            if (k >= ids.Count)
                throw new ArgumentException("No existe triangulación Delaunay: los puntos están alineados");

            // fan from the first point off the line to the collinear chain before it
            int c = ids[k], prevToNext = -1;
            bool left = Orient(ids[0], ids[1], c) > 0;
            for (int i = 0; i + 1 < k; i++)
            {
                int t = left ? AddTriangle(ids[i], ids[i + 1], c) : AddTriangle(ids[i + 1], ids[i], c);
                int toPrev = left ? t + 2 : t + 1, toNext = left ? t + 1 : t + 2;   // edges c-ids[i], c-ids[i+1]
                Link(t, -1);
                Link(toPrev, prevToNext);
                Link(toNext, -1);
                prevToNext = toNext;
            }
            List<int> hull = new List<int>();
            if (left) { hull.AddRange(ids.Take(k)); hull.Add(c); }
            else { hull.Add(ids[0]); hull.Add(c); for (int i = k - 1; i > 0; i--) hull.Add(ids[i]); }

            for (int j = k + 1; j < ids.Count; j++) AddOutside(ids[j], hull);
            // built counter-clockwise, given clockwise: ClassTopography.FindTriangleOfPoint2D takes a
            // point on an edge or vertex as inside only with the package's winding
            Triangles = new int[tri.Count];
            for (int t = 0; t < tri.Count; t += 3) { Triangles[t] = tri[t]; Triangles[t + 1] = tri[t + 2]; Triangles[t + 2] = tri[t + 1]; }
        }

        private void AddOutside(int p, List<int> hull)
        {
            int h = hull.Count;
            bool[] visible = new bool[h];
            for (int i = 0; i < h; i++) visible[i] = Orient(hull[i], hull[(i + 1) % h], p) < 0;
            int s = Array.FindIndex(visible, v => v);
            if (s < 0 || Array.TrueForAll(visible, v => v)) return;   // on the hull within rounding: left out as a duplicate
            while (visible[(s + h - 1) % h]) s = (s + h - 1) % h; // first visible edge of the run

            Stack<int> check = new Stack<int>();
            int prev = -1, n = 0;
            for (; visible[(s + n) % h]; n++)
            {
                int a = hull[(s + n) % h], b = hull[(s + n + 1) % h];
                int t = AddTriangle(b, a, p);
                Link(t, hullEdge[a]);
                Link(t + 1, prev >= 0 ? prev + 2 : -1);
                Link(t + 2, -1);
                prev = t;
                check.Push(t);
            }
            // the run's inner vertices leave the hull, p comes in
            List<int> next = new List<int> { hull[s], p };
            for (int i = s + n; i < s + h; i++) next.Add(hull[i % h]);
            hull.Clear();
            hull.AddRange(next);
            Legalize(check);
        }

        private void Legalize(Stack<int> check)
        {
            while (check.Count > 0)
            {
                int e = check.Pop(), o = twin[e];
                if (o < 0) continue;
                int e1 = Next(e), e2 = Next(e1), o1 = Next(o), o2 = Next(o1);
                int a = tri[e], b = tri[e1], p = tri[e2], q = tri[o2];
                if (!InCircle(a, b, p, q)) continue;
                int A1 = twin[e1], A2 = twin[e2], B1 = twin[o1], B2 = twin[o2];
                // (a,b,p)+(b,a,q) become (p,a,q)+(q,b,p)
                tri[e] = p; tri[e1] = a; tri[e2] = q;
                tri[o] = q; tri[o1] = b; tri[o2] = p;
                Link(e, A2); Link(e1, B1); Link(e2, o2); Link(o, B2); Link(o1, A1);
                check.Push(e); check.Push(e1); check.Push(o); check.Push(o1);
            }
        }

        private int AddTriangle(int a, int b, int c)
        {
            int t = tri.Count;
            tri.Add(a); tri.Add(b); tri.Add(c);
            twin.Add(-1); twin.Add(-1); twin.Add(-1);
            return t;
        }

        private void Link(int e, int o)
        {
            twin[e] = o;
            if (o >= 0) twin[o] = e;
            else hullEdge[tri[e]] = e;
        }

        private static int Next(int e) => e % 3 == 2 ? e - 2 : e + 1;

        /// <summary>Twice the signed area of (a,b,c), positive when counter-clockwise.</summary>
        private double Orient(int a, int b, int c) =>
            (pts[b].X - pts[a].X) * (pts[c].Y - pts[a].Y) - (pts[b].Y - pts[a].Y) * (pts[c].X - pts[a].X);

        private bool Collinear(int a, int b, int c) =>
            Math.Abs(Orient(a, b, c)) <= 1e-12 * (Math.Abs((pts[b].X - pts[a].X) * (pts[c].Y - pts[a].Y)) + Math.Abs((pts[b].Y - pts[a].Y) * (pts[c].X - pts[a].X)));

        /// <summary>True when d lies clearly inside the circumcircle of the counter-clockwise (a,b,c).</summary>
        private bool InCircle(int a, int b, int c, int d)
        {
            double ax = pts[a].X - pts[d].X, ay = pts[a].Y - pts[d].Y;
            double bx = pts[b].X - pts[d].X, by = pts[b].Y - pts[d].Y;
            double cx = pts[c].X - pts[d].X, cy = pts[c].Y - pts[d].Y;
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            double det = a2 * (bx * cy - cx * by) + b2 * (cx * ay - ax * cy) + c2 * (ax * by - bx * ay);
            double mag = a2 * (Math.Abs(bx * cy) + Math.Abs(cx * by)) + b2 * (Math.Abs(cx * ay) + Math.Abs(ax * cy)) + c2 * (Math.Abs(ax * by) + Math.Abs(bx * ay));
            return det > 1e-12 * mag;
        }
    }
}
