// Stand-in for Rhino's RhinoCommon SDK: plain value types (points, vectors, planes, boxes, transforms).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3d(Point3d point) : this(point.X, point.Y, point.Z)
        {
        }

        public Point3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z)
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public bool EpsilonEquals(Point3d other, double epsilon)
        {
            return Math.Abs(X - other.X) <= epsilon && Math.Abs(Y - other.Y) <= epsilon && Math.Abs(Z - other.Z) <= epsilon;
        }

        /// <summary>Transforms the point in place.</summary>
        public void Transform(Transform xform)
        {
            var w = xform[3, 0] * X + xform[3, 1] * Y + xform[3, 2] * Z + xform[3, 3];
            w = w == 0 ? 1 : w;
            var x = (xform[0, 0] * X + xform[0, 1] * Y + xform[0, 2] * Z + xform[0, 3]) / w;
            var y = (xform[1, 0] * X + xform[1, 1] * Y + xform[1, 2] * Z + xform[1, 3]) / w;
            var z = (xform[2, 0] * X + xform[2, 1] * Y + xform[2, 2] * Z + xform[2, 3]) / w;
            X = x;
            Y = y;
            Z = z;
        }

        internal static Point3d Lerp(Point3d a, Point3d b, double t) => a + (b - a) * t;

        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public static Vector3d operator *(Vector3d v, double f) => new Vector3d(v.X * f, v.Y * f, v.Z * f);
        public static Vector3d operator *(double f, Vector3d v) => v * f;
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);

        /// <summary>Transforms the vector in place by the linear part of the transform.</summary>
        public void Transform(Transform xform)
        {
            var x = xform[0, 0] * X + xform[0, 1] * Y + xform[0, 2] * Z;
            var y = xform[1, 0] * X + xform[1, 1] * Y + xform[1, 2] * Z;
            var z = xform[2, 0] * X + xform[2, 1] * Y + xform[2, 2] * Z;
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Counter-clockwise angle from a to b about the plane's normal, in [0, 2pi).</summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            var angleA = Math.Atan2(Dot(a, plane.YAxis), Dot(a, plane.XAxis));
            var angleB = Math.Atan2(Dot(b, plane.YAxis), Dot(b, plane.XAxis));
            var angle = angleB - angleA;
            while (angle < 0)
            {
                angle += 2 * Math.PI;
            }
            return angle >= 2 * Math.PI ? angle - 2 * Math.PI : angle;
        }

        internal static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        internal static Vector3d Cross(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        internal Vector3d Unit()
        {
            var length = Length;
            return length > 0 ? this * (1 / length) : this;
        }

        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Plane
    {
        /// <summary>A plane through origin with the given normal; a Z normal gives world X and Y axes.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            ZAxis = normal.Unit();
            var reference = Math.Abs(ZAxis.X) < 1e-12 && Math.Abs(ZAxis.Y) < 1e-12 ? Vector3d.YAxis : Vector3d.ZAxis;
            XAxis = Vector3d.Cross(reference, ZAxis).Unit();
            YAxis = Vector3d.Cross(ZAxis, XAxis).Unit();
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal => ZAxis;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.ZAxis);

        /// <summary>Plane coordinates (x, y, height above the plane) of a world point.</summary>
        internal Point3d ToLocal(Point3d p)
        {
            var v = p - Origin;
            return new Point3d(Vector3d.Dot(v, XAxis), Vector3d.Dot(v, YAxis), Vector3d.Dot(v, ZAxis));
        }

        internal Point3d FromLocal(Point3d p) => Origin + XAxis * p.X + YAxis * p.Y + ZAxis * p.Z;
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double Length => From.DistanceTo(To);

        /// <summary>Distance to the segment (finite) or to the infinite line through it.</summary>
        public double DistanceTo(Point3d point, bool limitToFiniteSegment)
        {
            return point.DistanceTo(Point3d.Lerp(From, To, ClosestParameter(point, limitToFiniteSegment)));
        }

        /// <summary>Parameter (0 at From, 1 at To) of the closest point on the segment or the infinite line.</summary>
        internal double ClosestParameter(Point3d point, bool limitToFiniteSegment)
        {
            var d = To - From;
            var lengthSquared = Vector3d.Dot(d, d);
            var t = lengthSquared > 0 ? Vector3d.Dot(point - From, d) / lengthSquared : 0;
            return limitToFiniteSegment ? Math.Max(0, Math.Min(1, t)) : t;
        }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To });
    }

    /// <summary>An ordered list of points.</summary>
    public class Polyline : List<Point3d>
    {
        public Polyline()
        {
        }

        public Polyline(IEnumerable<Point3d> points) : base(points)
        {
        }
    }

    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, double width, double height)
        {
            Plane = plane;
            Width = width;
            Height = height;
        }

        public Plane Plane { get; }
        public double Width { get; }
        public double Height { get; }

        /// <summary>Closed polyline from the plane origin along X, then Y.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            var o = Plane.Origin;
            var x = Plane.XAxis * Width;
            var y = Plane.YAxis * Height;
            return new NurbsCurve(new[] { o, o + x, o + x + y, o + y, o });
        }
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);

        public bool IsValid => Min.X != RhinoMath.UnsetValue && Max.X != RhinoMath.UnsetValue
            && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public Point3d Center => PointAt(0.5, 0.5, 0.5);

        public double Volume => IsValid ? (Max.X - Min.X) * (Max.Y - Min.Y) * (Max.Z - Min.Z) : 0;

        public Point3d PointAt(double tx, double ty, double tz) => new Point3d(
            Min.X + tx * (Max.X - Min.X), Min.Y + ty * (Max.Y - Min.Y), Min.Z + tz * (Max.Z - Min.Z));

        /// <summary>Grows this box to hold the other one; an unset box becomes the other.</summary>
        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
            {
                return;
            }
            if (!IsValid)
            {
                this = other;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }

        /// <summary>The box as a prism brep.</summary>
        public Brep ToBrep()
        {
            var footprint = new[]
            {
                Min, new Point3d(Max.X, Min.Y, Min.Z), new Point3d(Max.X, Max.Y, Min.Z), new Point3d(Min.X, Max.Y, Min.Z), Min
            };
            return new Brep(Polygons.ToPolygon(footprint), Min.Z, Max.Z - Min.Z);
        }

        internal static BoundingBox FromPoints(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
            {
                return Unset;
            }
            return new BoundingBox(
                new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)));
        }
    }

    public enum TransformRigidType
    {
        RigidReversing = -1,
        NotRigid = 0,
        Rigid = 1
    }

    /// <summary>A 4x4 matrix acting on column vectors (translation in the last column).</summary>
    public struct Transform
    {
        private readonly double[] m;

        private Transform(double[] values)
        {
            m = values;
        }

        /// <summary>
        /// This indexer is internal and read-only, and a Transform whose array is null (a
        /// default-constructed one) reads as all zeros. RhinoCommon's Transform indexer is public
        /// and can also be set.
        /// </summary>
        internal double this[int row, int column] => m == null ? 0 : m[row * 4 + column];

        public static Transform Identity => new Transform(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        /// <summary>Counter-clockwise rotation about the Z axis through center.</summary>
        public static Transform Rotation(double angleRadians, Point3d rotationCenter)
        {
            var c = Math.Cos(angleRadians);
            var s = Math.Sin(angleRadians);
            var rotation = new Transform(new double[] { c, -s, 0, 0, s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
            var toOrigin = Translation(-rotationCenter.X, -rotationCenter.Y, -rotationCenter.Z);
            var back = Translation(rotationCenter.X, rotationCenter.Y, rotationCenter.Z);
            return back * rotation * toOrigin;
        }

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

        public static Transform Translation(double dx, double dy, double dz) =>
            new Transform(new double[] { 1, 0, 0, dx, 0, 1, 0, dy, 0, 0, 1, dz, 0, 0, 0, 1 });

        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            var f = scaleFactor;
            return new Transform(new double[]
            {
                f, 0, 0, anchor.X * (1 - f), 0, f, 0, anchor.Y * (1 - f), 0, 0, f, anchor.Z * (1 - f), 0, 0, 0, 1
            });
        }

        /// <summary>Reflection through the plane.</summary>
        public static Transform Mirror(Plane mirrorPlane)
        {
            var n = mirrorPlane.Normal;
            var d = Vector3d.Dot(new Vector3d(mirrorPlane.Origin.X, mirrorPlane.Origin.Y, mirrorPlane.Origin.Z), n);
            var a = new[] { n.X, n.Y, n.Z };
            var values = new double[16];
            for (var r = 0; r < 3; r++)
            {
                for (var c = 0; c < 3; c++)
                {
                    values[r * 4 + c] = (r == c ? 1 : 0) - 2 * a[r] * a[c];
                }
                values[r * 4 + 3] = 2 * d * a[r];
            }
            values[15] = 1;
            return new Transform(values);
        }

        public static Transform Multiply(Transform a, Transform b) => a * b;

        public static Transform operator *(Transform a, Transform b)
        {
            var values = new double[16];
            for (var r = 0; r < 4; r++)
            {
                for (var c = 0; c < 4; c++)
                {
                    values[r * 4 + c] = Enumerable.Range(0, 4).Sum(k => a[r, k] * b[k, c]);
                }
            }
            return new Transform(values);
        }

        /// <summary>Determinant of the 4x4 matrix (negative when the transform mirrors).</summary>
        public double Determinant
        {
            get
            {
                var self = this;
                return Enumerable.Range(0, 4).Sum(c =>
                {
                    var cols = Enumerable.Range(0, 4).Where(k => k != c).ToArray();
                    return (c % 2 == 0 ? 1 : -1) * self[0, c] * self.Determinant3(1, 2, 3, cols[0], cols[1], cols[2]);
                });
            }
        }

        private double Determinant3(int r0, int r1, int r2, int c0, int c1, int c2) =>
            this[r0, c0] * (this[r1, c1] * this[r2, c2] - this[r1, c2] * this[r2, c1])
            - this[r0, c1] * (this[r1, c0] * this[r2, c2] - this[r1, c2] * this[r2, c0])
            + this[r0, c2] * (this[r1, c0] * this[r2, c1] - this[r1, c1] * this[r2, c0]);

        /// <summary>
        /// Splits the transform into a translation (last column) and its linear part (upper-left 3x3,
        /// a mirror included); tells whether that part is a rotation, a rotation with a reflection, or neither.
        /// </summary>
        public TransformRigidType DecomposeRigid(out Vector3d translation, out Transform rotation, double tolerance)
        {
            translation = new Vector3d(this[0, 3], this[1, 3], this[2, 3]);
            var values = new double[16];
            for (var r = 0; r < 3; r++)
            {
                for (var c = 0; c < 3; c++)
                {
                    values[r * 4 + c] = this[r, c];
                }
            }
            values[15] = 1;
            rotation = new Transform(values);
            var linear = rotation;
            var orthonormal = Enumerable.Range(0, 3).All(i => Enumerable.Range(0, 3).All(j =>
                Math.Abs(Enumerable.Range(0, 3).Sum(k => linear[k, i] * linear[k, j]) - (i == j ? 1 : 0)) <= tolerance));
            if (!orthonormal || this[3, 0] != 0 || this[3, 1] != 0 || this[3, 2] != 0)
            {
                return TransformRigidType.NotRigid;
            }
            return rotation.Determinant < 0 ? TransformRigidType.RigidReversing : TransformRigidType.Rigid;
        }
    }

    /// <summary>Identifies a sub-part of a geometry (the stand-in only passes <see cref="Unset"/>).</summary>
    public struct ComponentIndex
    {
        public ComponentIndex(int index)
        {
            Index = index;
        }

        public int Index { get; }
        public static ComponentIndex Unset => new ComponentIndex(-1);
    }
}
