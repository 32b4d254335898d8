// Stand-in for Rhino's RhinoCommon SDK: curves, every one of them a polyline.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// A polyline through its vertices. The parameter t runs over the vertex indices:
    /// vertex i sits at t = i, and t between i and i + 1 interpolates linearly.
    /// </summary>
    public abstract class Curve : GeometryBase
    {
        private const double JoinTolerance = 1e-6;
        private const double ParameterTolerance = 1e-9;

        protected Curve(IEnumerable<Point3d> points)
        {
            Vertices = points.ToList();
        }

        internal List<Point3d> Vertices { get; private set; }

        private int LastIndex => Vertices.Count - 1;

        public Point3d PointAtStart => Vertices.Count > 0 ? Vertices[0] : Point3d.Unset;

        public Point3d PointAtEnd => Vertices.Count > 0 ? Vertices[LastIndex] : Point3d.Unset;

        /// <summary>More than two vertices, the first and last coinciding.</summary>
        public bool IsClosed => Vertices.Count > 2 && Vertices[0].DistanceTo(Vertices[LastIndex]) <= RhinoMath.ZeroTolerance;

        public bool IsValid => Vertices.Count >= 2
            && Vertices.All(p => double.IsFinite(p.X) && double.IsFinite(p.Y) && double.IsFinite(p.Z))
            && GetLength() > 0;

        public bool IsShort(double tolerance) => GetLength() <= tolerance;

        /// <summary>Every stand-in curve is a polyline.</summary>
        public bool IsPolyline() => true;

        /// <summary>True when all vertices lie on one line.</summary>
        public bool IsLinear()
        {
            if (Vertices.Count < 2)
            {
                return false;
            }
            var start = Vertices[0];
            var far = Vertices.OrderByDescending(p => p.DistanceTo(start)).First();
            var length = far.DistanceTo(start);
            var line = new Line(start, far);
            return length > 0 && Vertices.All(p => line.DistanceTo(p, false) <= RhinoMath.ZeroTolerance * Math.Max(1, length));
        }

        /// <summary>Orientation in XY by signed area; Undefined for an open curve.</summary>
        public CurveOrientation ClosedCurveOrientation()
        {
            if (!IsClosed)
            {
                return CurveOrientation.Undefined;
            }
            var area = Polygons.SignedArea(Vertices);
            return area > 0 ? CurveOrientation.CounterClockwise : area < 0 ? CurveOrientation.Clockwise : CurveOrientation.Undefined;
        }

        public bool Reverse()
        {
            Vertices.Reverse();
            return true;
        }

        public double GetLength() => Enumerable.Range(0, Math.Max(0, LastIndex)).Sum(i => Vertices[i].DistanceTo(Vertices[i + 1]));

        public Point3d PointAt(double t)
        {
            if (Vertices.Count < 2)
            {
                return Vertices.Count == 1 ? Vertices[0] : Point3d.Unset;
            }
            t = Math.Max(0, Math.Min(LastIndex, t));
            var i = Math.Min((int)Math.Floor(t), LastIndex - 1);
            return Point3d.Lerp(Vertices[i], Vertices[i + 1], t - i);
        }

        public Point3d PointAtNormalizedLength(double length) =>
            PointAt(ParameterAtLength(Math.Max(0, Math.Min(1, length)) * GetLength()));

        /// <summary>Parameter t of the point of the curve closest to testPoint.</summary>
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = 0;
            if (Vertices.Count == 0)
            {
                return false;
            }
            var best = testPoint.DistanceTo(Vertices[0]);
            for (var i = 0; i < LastIndex; i++)
            {
                var s = new Line(Vertices[i], Vertices[i + 1]).ClosestParameter(testPoint, true);
                var distance = testPoint.DistanceTo(Point3d.Lerp(Vertices[i], Vertices[i + 1], s));
                if (distance < best)
                {
                    best = distance;
                    t = i + s;
                }
            }
            return true;
        }

        /// <summary>One LineCurve per consecutive vertex pair, zero-length ones included.</summary>
        public Curve[] DuplicateSegments() => Enumerable.Range(0, Math.Max(0, LastIndex))
            .Select(i => (Curve)new LineCurve(Vertices[i], Vertices[i + 1]))
            .ToArray();

        /// <summary>Parameters of the points dividing the curve into segmentCount equal-length parts.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1 || Vertices.Count < 2)
            {
                // On a count below one or a curve with fewer than two vertices, this stub returns
                // an empty array, whereas Rhino's DivideByCount returns null on failure.
                return new double[0];
            }
            var total = GetLength();
            var first = includeEnds ? 0 : 1;
            var last = IsClosed || !includeEnds ? segmentCount - 1 : segmentCount;
            return Enumerable.Range(first, Math.Max(0, last - first + 1))
                .Select(k => ParameterAtLength(total * k / segmentCount))
                .ToArray();
        }

        /// <summary>
        /// Pieces between the sorted distinct parameters strictly inside the domain. A closed curve split
        /// at k parameters gives k pieces (the piece across the seam joined), unless a parameter is at the seam.
        /// </summary>
        public Curve[] Split(IEnumerable<double> t)
        {
            var parameters = t.ToList();
            var end = LastIndex;
            var cuts = new List<double>();
            foreach (var p in parameters.Where(p => p > ParameterTolerance && p < end - ParameterTolerance).OrderBy(p => p))
            {
                if (cuts.Count == 0 || p - cuts[cuts.Count - 1] > ParameterTolerance)
                {
                    cuts.Add(p);
                }
            }
            if (cuts.Count == 0)
            {
                return new[] { (Curve)Duplicate() };
            }
            var acrossSeam = IsClosed && !parameters.Any(p => p <= ParameterTolerance || p >= end - ParameterTolerance);
            var bounds = acrossSeam ? cuts : new[] { 0.0 }.Concat(cuts).Append(end).ToList();
            var pieces = Enumerable.Range(0, bounds.Count - 1)
                .Select(i => (Curve)new PolylineCurve(SubPoints(bounds[i], bounds[i + 1])))
                .ToList();
            if (acrossSeam)
            {
                pieces.Add(new PolylineCurve(SubPoints(cuts.Last(), end).Concat(SubPoints(0, cuts[0]).Skip(1))));
            }
            return pieces.ToArray();
        }

        /// <summary>
        /// One mitred offset polyline: each segment moved by |distance| to the right of the direction of
        /// travel (seen from the plane's normal) for a positive distance, to the left for a negative one;
        /// consecutive offset lines meet at sharp corners (whatever the corner style); closed curves wrap.
        /// </summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            var local = new List<Point3d>();
            foreach (var p in Vertices.Select(plane.ToLocal))
            {
                if (local.Count == 0 || local[local.Count - 1].DistanceTo(p) > RhinoMath.ZeroTolerance)
                {
                    local.Add(p);
                }
            }
            var closed = IsClosed && local.Count > 3;
            if (closed)
            {
                local.RemoveAt(local.Count - 1);
            }
            if (local.Count < 2)
            {
                return new Curve[0];
            }
            var count = local.Count;
            var segmentCount = closed ? count : count - 1;
            var starts = new Point3d[segmentCount];
            var directions = new Vector3d[segmentCount];
            for (var i = 0; i < segmentCount; i++)
            {
                var a = local[i];
                var d = local[(i + 1) % count] - a;
                d = new Vector3d(d.X, d.Y, 0).Unit();
                directions[i] = d;
                starts[i] = a + new Vector3d(d.Y, -d.X, 0) * distance;
            }
            var result = new List<Point3d>();
            for (var i = 0; i < count; i++)
            {
                Point3d p;
                if (!closed && i == 0)
                {
                    p = starts[0];
                }
                else if (!closed && i == count - 1)
                {
                    var d = directions[segmentCount - 1];
                    p = local[i] + new Vector3d(d.Y, -d.X, 0) * distance;
                }
                else
                {
                    var previous = (i - 1 + segmentCount) % segmentCount;
                    p = IntersectXY(starts[previous], directions[previous], starts[i], directions[i]);
                }
                result.Add(plane.FromLocal(new Point3d(p.X, p.Y, local[i].Z)));
            }
            if (closed)
            {
                result.Add(result[0]);
            }
            return new Curve[] { new PolylineCurve(result) };
        }

        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.FromPoints(Vertices);

        public override GeometryBase Duplicate()
        {
            var copy = (Curve)MemberwiseClone();
            copy.Vertices = new List<Point3d>(Vertices);
            return copy;
        }

        public override bool Transform(Transform xform)
        {
            for (var i = 0; i < Vertices.Count; i++)
            {
                var p = Vertices[i];
                p.Transform(xform);
                Vertices[i] = p;
            }
            return true;
        }

        /// <summary>
        /// Chains curves that meet end to end, reversing pieces as needed; a chain whose ends meet is closed.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            bool Meets(Point3d a, Point3d b) => a.DistanceTo(b) <= JoinTolerance;
            bool Closes(List<Point3d> chain) => chain.Count > 2 && Meets(chain[0], chain[chain.Count - 1]);

            var pieces = inputCurves.Where(c => c != null && c.Vertices.Count >= 2).Select(c => c.Vertices.ToList()).ToList();
            var joined = new List<Curve>();
            while (pieces.Count > 0)
            {
                var chain = pieces[0];
                pieces.RemoveAt(0);
                var grown = true;
                while (grown && !Closes(chain))
                {
                    grown = false;
                    for (var i = 0; i < pieces.Count && !grown; i++)
                    {
                        var piece = pieces[i];
                        if (Meets(chain[chain.Count - 1], piece[piece.Count - 1]) || Meets(chain[0], piece[0]))
                        {
                            piece.Reverse();
                        }
                        if (Meets(chain[chain.Count - 1], piece[0]))
                        {
                            chain.AddRange(piece.Skip(1));
                            grown = true;
                        }
                        else if (Meets(chain[0], piece[piece.Count - 1]))
                        {
                            chain.InsertRange(0, piece.Take(piece.Count - 1));
                            grown = true;
                        }
                        if (grown)
                        {
                            pieces.RemoveAt(i);
                        }
                    }
                }
                if (Closes(chain))
                {
                    chain[chain.Count - 1] = chain[0];
                }
                joined.Add(new PolylineCurve(chain));
            }
            return joined.ToArray();
        }

        /// <summary>Union of the regions of the closed curves in XY: exterior and hole rings. Open curves are ignored.</summary>
        public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance)
        {
            var closed = curves.Where(c => c != null && c.IsClosed).ToList();
            if (closed.Count == 0)
            {
                return new Curve[0];
            }
            var union = Polygons.Union(closed.Select(c => Polygons.ToPolygon(c.Vertices)));
            return Polygons.ToCurves(union, closed[0].PointAtStart.Z);
        }

        /// <summary>The region of curveA minus the regions of the closed subtractors, as rings.</summary>
        public static Curve[] CreateBooleanDifference(Curve curveA, IEnumerable<Curve> subtractors)
        {
            if (curveA == null || !curveA.IsClosed)
            {
                return new Curve[0];
            }
            var cutters = Polygons.Union(subtractors.Where(c => c != null && c.IsClosed).Select(c => Polygons.ToPolygon(c.Vertices)));
            var difference = Polygons.Difference(Polygons.ToPolygon(curveA.Vertices), cutters);
            return Polygons.ToCurves(difference, curveA.PointAtStart.Z);
        }

        private double ParameterAtLength(double length)
        {
            for (var i = 0; i < LastIndex; i++)
            {
                var segment = Vertices[i].DistanceTo(Vertices[i + 1]);
                if (length <= segment && segment > 0)
                {
                    return i + length / segment;
                }
                length -= segment;
            }
            return Math.Max(0, LastIndex);
        }

        private List<Point3d> SubPoints(double from, double to)
        {
            var points = new List<Point3d> { PointAt(from) };
            points.AddRange(Enumerable.Range(0, Vertices.Count)
                .Where(i => i > from + ParameterTolerance && i < to - ParameterTolerance)
                .Select(i => Vertices[i]));
            points.Add(PointAt(to));
            return points;
        }

        private static Point3d IntersectXY(Point3d a, Vector3d da, Point3d b, Vector3d db)
        {
            var cross = da.X * db.Y - da.Y * db.X;
            if (Math.Abs(cross) < 1e-12)
            {
                return b;
            }
            var s = ((b.X - a.X) * db.Y - (b.Y - a.Y) * db.X) / cross;
            return a + da * s;
        }
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points)
        {
        }
    }

    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to })
        {
        }
    }

    /// <summary>What Line.ToNurbsCurve and Rectangle3d.ToNurbsCurve return: also a polyline here.</summary>
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points)
        {
        }
    }
}
