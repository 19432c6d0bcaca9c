/*
 * Provides planar geometry helpers: a point type, Euclidean distance that ignores z, and
 * Interpolation2D, which finds the point at a given distance from one point toward another. The
 * interpolation rebuilds a full direction angle from an acute reference angle and the quadrant of
 * the target. It then applies that quadrant's signs to the cosine and sine offsets. The outer
 * class holds no state, and its nested classes work independently.
 */
using System;
using System.Linq;

namespace Caldaria.Toolcaz.UTILS
{
    public class ClassSpatialAnalysis
    {
        public ClassSpatialAnalysis() { }

        /// <summary>
        /// z defaults to 0 and is not read by Distancia or Interpolation2D, so results are always
        /// flat.
        /// </summary>
        public class Point {
            public double x;
            public double y;
            public double z;

            public Point(double x, double y, double z = 0.0) {
                this.x = x;
                this.y = y;
                this.z = z;
            }
        }

        public class Geometry {
            public static double Distancia(Point from, Point to) {
                return Math.Pow(Math.Pow(from.x - to.x, 2) + Math.Pow(from.y - to.y, 2), 0.5);
            }

            /// <summary>
            /// Example: Distancia(0, dy) gives |dy|, which Interpolation2D uses as the absolute
            /// vertical difference.
            /// </summary>
            public static double Distancia(double dX, double dY) {
                return Math.Pow(Math.Pow(dX, 2) + Math.Pow(dY, 2), 0.5);
            }
            
            /// <summary>
            /// Computes atan(x/√(1−x²)), for example x=0.5 gives atan(0.577), or π/6. For x=1 the
            /// division gives +∞, and Atan returns π/2.
            /// </summary>
            public static double ArcSin(double x) {
                return Math.Atan(x / Math.Pow((-x * x + 1), 0.5));
            }
        }

        public class Interpolation2D {
            public Point pInterpol = null;

            /// <summary>
            /// delta is measured from `from` along the line toward `to`. It is not limited to the
            /// distance between them, so a larger delta lands beyond `to`. Example: from (0,0), to
            /// (3,4), delta 5 gives a distance of 5, |dy|=4, and a reference angle of asin(0.8).
            /// That is quadrant I, so the result is (0+3, 0+4). With `to` at (−3,−4), the third
            /// branch gives (−3,−4).
            /// </summary>
            public Interpolation2D(Point from, Point to, double delta) {
                double myAngle = 0.0;
                double xCoordInter = 0.0, yCoordInter = 0.0;


                double senA = 0.0, cosA = 0.0;

                double distance = Geometry.Distancia(from, to);
                double absDeltaY = Geometry.Distancia(0, from.y - to.y);

                double p2Angle = Math.Asin(absDeltaY / distance);
                p2Angle = Geometry.ArcSin(absDeltaY / distance);

                // Turns the reference angle into a full direction angle by quadrant. A point
                // straight right or straight up keeps myAngle 0; straight left or down is taken as
                // the third quadrant (π or 3π/2).
                if(to.x > from.x && to.y > from.y)        { myAngle = p2Angle; }
                else if(to.x < from.x && to.y > from.y)   { myAngle = Math.PI - p2Angle; }
                else if(to.x <= from.x && to.y <= from.y) { myAngle = Math.PI + p2Angle; }
                else if(to.x > from.x && to.y < from.y)   { myAngle = (Math.PI * 2) - p2Angle; }

                // Each branch applies the signs for its quadrant to delta·cos and delta·sin of the
                // reference angle. Coincident points (NaN) match no branch and leave the result at
                // (0,0).
                if (myAngle < (Math.PI / 2.0))  {
                    senA  = delta * Math.Sin(p2Angle);
                    cosA  = delta * Math.Cos(p2Angle);
                    xCoordInter = from.x + cosA;
                    yCoordInter = from.y + senA;
                } else if (myAngle > (Math.PI / 2.0) && myAngle < (Math.PI)) {
                    senA  = delta * Math.Sin(p2Angle);
                    cosA  = delta * Math.Cos(p2Angle);
                    xCoordInter = from.x - cosA;
                    yCoordInter = from.y + senA;
                } else if (myAngle > (Math.PI / 2.0) && myAngle <= (3 * (Math.PI / 2.0))) {
                    cosA  = delta * Math.Cos(p2Angle);
                    senA  = delta * Math.Sin(p2Angle);
                    xCoordInter = from.x - cosA;
                    yCoordInter = from.y - senA;
                } else if (myAngle > (3 * (Math.PI / 2.0)) && myAngle < (Math.PI * 2.0)) {
                    cosA  = delta * Math.Cos(p2Angle);
                    senA  = delta * Math.Sin(p2Angle);
                    xCoordInter = from.x + cosA;
                    yCoordInter = from.y - senA;
                }

                // The interpolated point gets z 0 from the constructor default.
                pInterpol = new Point(xCoordInter, yCoordInter);
            }
        }

    }
}
