// Stand-in for the Teigha .NET library, which reads the drawing from an ASCII DXF file.
using System.Collections.Generic;

namespace Teigha.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        // Multiplies the point, as a column, by the matrix.
        public Point3d TransformBy(Matrix3d m)
        {
            double[] a = m.Rows;
            return new Point3d(a[0] * X + a[1] * Y + a[2] * Z + a[3],
                               a[4] * X + a[5] * Y + a[6] * Z + a[7],
                               a[8] * X + a[9] * Y + a[10] * Z + a[11]);
        }
    }

    // A 4x4 transform whose bottom row is 0 0 0 1; Rows holds the top three rows, row by row.
    public struct Matrix3d
    {
        internal Matrix3d(double[] rows)
        {
            Rows = rows;
        }

        internal double[] Rows { get; private set; }
    }

    public class Point2dCollection : List<Point2d>
    {
    }

    public abstract class Curve2d
    {
        internal Curve2d(Point2d startPoint, Point2d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point2d StartPoint { get; private set; }
        public Point2d EndPoint { get; private set; }

        public bool IsClosed()
        {
            return System.Math.Abs(StartPoint.X - EndPoint.X) < 1e-9 && System.Math.Abs(StartPoint.Y - EndPoint.Y) < 1e-9;
        }
    }

    public class Curve2dCollection : List<Curve2d>
    {
    }

    public class LineSegment2d : Curve2d
    {
        internal LineSegment2d(Point2d startPoint, Point2d endPoint) : base(startPoint, endPoint)
        {
        }
    }

    public class EllipticalArc2d : Curve2d
    {
        /// <summary>
        /// Only the two end points are kept, whereas the library's EllipticalArc2d also has its
        /// centre, axes, radii and angles.
        /// </summary>
        internal EllipticalArc2d(Point2d startPoint, Point2d endPoint) : base(startPoint, endPoint)
        {
        }
    }

    // Angles are in radians, EndAngle >= StartAngle; a clockwise arc measures them clockwise.
    public class CircularArc2d : Curve2d
    {
        /// <summary>
        /// There is no Radius here, unlike the library's CircularArc2d; only the centre, the
        /// angles, the direction and the end points are kept.
        /// </summary>
        internal CircularArc2d(Point2d center, double startAngle, double endAngle, bool isClockWise, Point2d startPoint, Point2d endPoint)
            : base(startPoint, endPoint)
        {
            Center = center;
            StartAngle = startAngle;
            EndAngle = endAngle;
            IsClockWise = isClockWise;
        }

        public Point2d Center { get; private set; }
        public double StartAngle { get; private set; }
        public double EndAngle { get; private set; }
        public bool IsClockWise { get; private set; }
    }

    public class NurbCurve2d : Curve2d
    {
        // A clamped spline starts at its first control point and ends at its last.
        internal NurbCurve2d(Point2dCollection controlPoints)
            : base(controlPoints[0], controlPoints[controlPoints.Count - 1])
        {
            DefinitionData = new NurbCurve2dData(controlPoints);
        }

        public NurbCurve2dData DefinitionData { get; private set; }
    }

    public struct NurbCurve2dData
    {
        internal NurbCurve2dData(Point2dCollection controlPoints)
        {
            ControlPoints = controlPoints;
        }

        public Point2dCollection ControlPoints { get; private set; }
    }
}
