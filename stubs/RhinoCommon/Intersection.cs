// Stand-in for Rhino's RhinoCommon SDK: curve intersections, segment against segment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public class IntersectionEvent
    {
        internal IntersectionEvent(Point3d pointA, Point3d pointB, double parameterA, double parameterB)
        {
            PointA = pointA;
            PointB = pointB;
            ParameterA = parameterA;
            ParameterB = parameterB;
        }

        public Point3d PointA { get; }
        public Point3d PointB { get; }

        /// <summary>Parameter on the first curve (vertex-index based).</summary>
        public double ParameterA { get; }

        /// <summary>Parameter on the second curve or line.</summary>
        public double ParameterB { get; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;

        internal CurveIntersections(List<IntersectionEvent> events)
        {
            this.events = events;
        }

        public int Count => events.Count;

        public IntersectionEvent this[int index] => events[index];

        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Intersection
    {
        /// <summary>Crossings and touches between non-adjacent segments of the curve.</summary>
        public static CurveIntersections CurveSelf(Curve curve, double tolerance)
        {
            var v = curve.Vertices;
            var n = v.Count - 1;
            var events = new List<IntersectionEvent>();
            for (var i = 0; i < n; i++)
            {
                for (var j = i + 2; j < n; j++)
                {
                    if (curve.IsClosed && i == 0 && j == n - 1)
                    {
                        continue;
                    }
                    foreach (var (ta, tb) in SegmentSegment(v[i], v[i + 1], v[j], v[j + 1], tolerance))
                    {
                        // Both parameters count whole segments from the curve's first vertex, so
                        // segment i spans i to i + 1. In RhinoCommon, event parameters lie in the
                        // curve's own domain.
                        Add(events, curve.PointAt(i + ta), curve.PointAt(j + tb), i + ta, j + tb, tolerance);
                    }
                }
            }
            return new CurveIntersections(events);
        }

        /// <summary>Points where the curves' segments meet; a collinear overlap reports its end points.</summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            var a = curveA.Vertices;
            var b = curveB.Vertices;
            var events = new List<IntersectionEvent>();
            for (var i = 0; i + 1 < a.Count; i++)
            {
                for (var j = 0; j + 1 < b.Count; j++)
                {
                    // overlapTolerance is ignored, and a collinear overlap comes back as up to two
                    // separate point events at its ends. RhinoCommon reports an overlap as one
                    // event whose IsOverlap is true, spanning the shared stretch of each curve.
                    foreach (var (ta, tb) in SegmentSegment(a[i], a[i + 1], b[j], b[j + 1], tolerance))
                    {
                        Add(events, curveA.PointAt(i + ta), curveB.PointAt(j + tb), i + ta, j + tb, tolerance);
                    }
                }
            }
            return new CurveIntersections(events);
        }

        /// <summary>Intersections of the curve with the infinite line through line.From and line.To.</summary>
        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance)
        {
            var direction = line.To - line.From;
            var length = direction.Length;
            if (length <= 0)
            {
                return new CurveIntersections(new List<IntersectionEvent>());
            }
            var box = curve.GetBoundingBox(true);
            var reach = (box.Max - box.Min).Length + box.Center.DistanceTo(line.From) + length + 1;
            var unit = direction * (1 / length);
            var from = line.From - unit * reach;
            var to = line.From + unit * reach;
            var v = curve.Vertices;
            var events = new List<IntersectionEvent>();
            for (var i = 0; i + 1 < v.Count; i++)
            {
                // As in CurveCurve, overlapTolerance is unused, and a segment lying along the line
                // yields its overlap end points rather than one overlap event.
                foreach (var (ta, _) in SegmentSegment(v[i], v[i + 1], from, to, tolerance))
                {
                    var pointA = curve.PointAt(i + ta);
                    var tb = line.ClosestParameter(pointA, false);
                    Add(events, pointA, line.From + direction * tb, i + ta, tb, tolerance);
                }
            }
            return new CurveIntersections(events);
        }

        private static void Add(List<IntersectionEvent> events, Point3d pointA, Point3d pointB, double ta, double tb, double tolerance)
        {
            if (!events.Any(e => e.PointA.DistanceTo(pointA) <= tolerance && e.PointB.DistanceTo(pointB) <= tolerance))
            {
                events.Add(new IntersectionEvent(pointA, pointB, ta, tb));
            }
        }

        /// <summary>Local parameters (0..1) of where segments p1q1 and p2q2 come within tolerance.</summary>
        private static List<(double, double)> SegmentSegment(Point3d p1, Point3d q1, Point3d p2, Point3d q2, double tolerance)
        {
            double Clamp(double x) => Math.Max(0, Math.Min(1, x));
            var result = new List<(double, double)>();
            var d1 = q1 - p1;
            var d2 = q2 - p2;
            var r = p1 - p2;
            var a = Vector3d.Dot(d1, d1);
            var e = Vector3d.Dot(d2, d2);
            var f = Vector3d.Dot(d2, r);
            const double tiny = 1e-24;
            if (a <= tiny || e <= tiny)
            {
                var s0 = a <= tiny ? 0 : Clamp(-Vector3d.Dot(d1, r) / a);
                var t0 = e <= tiny ? 0 : Clamp(f / e);
                if ((p1 + d1 * s0).DistanceTo(p2 + d2 * t0) <= tolerance)
                {
                    result.Add((s0, t0));
                }
                return result;
            }
            var c = Vector3d.Dot(d1, r);
            var b = Vector3d.Dot(d1, d2);
            var denominator = a * e - b * b;
            if (denominator <= 1e-12 * a * e)
            {
                var line = new Line(p1, q1);
                if (line.DistanceTo(p2, false) > tolerance || line.DistanceTo(q2, false) > tolerance)
                {
                    return result;
                }
                var u0 = Vector3d.Dot(p2 - p1, d1) / a;
                var u1 = Vector3d.Dot(q2 - p1, d1) / a;
                var lo = Math.Max(0, Math.Min(u0, u1));
                var hi = Math.Min(1, Math.Max(u0, u1));
                var slack = tolerance / Math.Sqrt(a);
                if (lo > hi + slack)
                {
                    return result;
                }
                hi = Math.Max(lo, hi);
                double OnB(double s) => Clamp(Vector3d.Dot(p1 + d1 * s - p2, d2) / e);
                result.Add((lo, OnB(lo)));
                if (hi - lo > slack)
                {
                    result.Add((hi, OnB(hi)));
                }
                return result;
            }
            var sa = Clamp((b * f - c * e) / denominator);
            var tb = (b * sa + f) / e;
            if (tb < 0)
            {
                tb = 0;
                sa = Clamp(-c / a);
            }
            else if (tb > 1)
            {
                tb = 1;
                sa = Clamp((b - c) / a);
            }
            if ((p1 + d1 * sa).DistanceTo(p2 + d2 * tb) <= tolerance)
            {
                result.Add((sa, tb));
            }
            return result;
        }
    }
}
