// AutoCAD stand-in: Autodesk.AutoCAD.Geometry (points, vectors, matrices the plug-in uses).
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public double X { get; }
        public double Y { get; }
        public Point2d(double x, double y) { X = x; Y = y; }
        public static Point2d Origin => new Point2d(0, 0);
        public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);
        public double GetDistanceTo(Point2d p) => Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
        public Point3d Convert3d() => new Point3d(X, Y, 0);
        public double[] ToArray() => new[] { X, Y };
        public override string ToString() => "(" + X + "," + Y + ")";
    }

    public struct Point3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double GetDistanceTo(Point3d p) => Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y) + (p.Z - Z) * (p.Z - Z));
        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);
        /// <summary>
        /// The plane is ignored and Z is simply dropped, whereas AutoCAD expresses the point in the
        /// plane's own coordinates.
        /// </summary>
        public Point2d Convert2d(Plane plane) => new Point2d(X, Y);
        public Point3d TransformBy(Matrix3d m) => m.Apply(this);
        public Point3d Add(Vector3d v) => new Point3d(X + v.X, Y + v.Y, Z + v.Z);
        public static Point3d operator +(Point3d p, Vector3d v) => p.Add(v);
        /// <summary>
        /// Coordinates must match exactly in this stub, while AutoCAD compares them within the
        /// global tolerance.
        /// </summary>
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object o) => o is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public double[] ToArray() => new[] { X, Y, Z };
        public override string ToString() => "(" + X + "," + Y + "," + Z + ")";
    }

    public class Plane { }

    public struct Vector2d
    {
        public double X { get; }
        public double Y { get; }
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double Angle { get { double a = Math.Atan2(Y, X); return a < 0 ? a + 2 * Math.PI : a; } }
        public double Length => Math.Sqrt(X * X + Y * Y);
    }

    public struct Vector3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    public struct Scale3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Scale3d(double s) { X = Y = Z = s; }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    /// <summary>An affine transform kept as scale, rotation and translation (all the block transforms use).</summary>
    public struct Matrix3d
    {
        /// <summary>
        /// Holds only axis scales, a rotation about Z and a shift, not the full 4×4 matrix that
        /// AutoCAD keeps.
        /// </summary>
        internal double Sx, Sy, Sz, Rot, Tx, Ty, Tz;
        internal bool Set;
        public static Matrix3d Identity => new Matrix3d { Sx = 1, Sy = 1, Sz = 1, Set = true };
        internal static Matrix3d Of(Point3d pos, Scale3d s, double rot) =>
            new Matrix3d { Sx = s.X, Sy = s.Y, Sz = s.Z, Rot = rot, Tx = pos.X, Ty = pos.Y, Tz = pos.Z, Set = true };
        internal Point3d Apply(Point3d p)
        {
            if (!Set) return p;
            double x = p.X * Sx, y = p.Y * Sy, c = Math.Cos(Rot), s = Math.Sin(Rot);
            return new Point3d(x * c - y * s + Tx, x * s + y * c + Ty, p.Z * Sz + Tz);
        }
        public static Matrix3d Displacement(Vector3d v) => new Matrix3d { Sx = 1, Sy = 1, Sz = 1, Tx = v.X, Ty = v.Y, Tz = v.Z, Set = true };
    }

    public class Point2dCollection : List<Point2d> { public Point2dCollection() { } }
    public class Point3dCollection : List<Point3d> { public Point3dCollection() { } }
    public class Int32Collection : List<int> { public Int32Collection() { } }
}
