using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;

namespace Geometry
{
    /// <summary>
    /// Point and line operations on integer millimetre coordinates.
    /// </summary>
    public static class Geo
    {
        /// <summary>
        /// Rotates p counter-clockwise about center, rounded to the nearest integer point.
        /// </summary>
        public static IntPoint RotatePoint(IntPoint center, IntPoint p, double radians)
        {
            var cos = Math.Cos(radians);
            var sin = Math.Sin(radians);
            double dx = p.X - center.X;
            double dy = p.Y - center.Y;
            return Round(center.X + dx * cos - dy * sin, center.Y + dx * sin + dy * cos);
        }

        /// <summary>
        /// Cuts every line at every point where it crosses or touches another line (T-junctions and
        /// collinear overlaps included). Zero-length and duplicate pieces are dropped.
        /// </summary>
        public static List<PFLine> SplitLinesWithEachOther(List<PFLine> lines)
        {
            var segments = lines.Where(l => l.Points[0] != l.Points[1]).ToList();
            var cuts = segments.Select(l => new List<IntPoint>(l.Points)).ToList();
            // each pair is intersected once, so both lines are cut at the very same (rounded) point
            for (var i = 0; i < segments.Count; i++)
            {
                for (var j = i + 1; j < segments.Count; j++)
                {
                    foreach (var point in Intersections(segments[i], segments[j]))
                    {
                        cuts[i].Add(point);
                        cuts[j].Add(point);
                    }
                }
            }

            var seen = new HashSet<(IntPoint, IntPoint)>();
            var result = new List<PFLine>();
            for (var i = 0; i < segments.Count; i++)
            {
                var a = segments[i].Points[0];
                var b = segments[i].Points[1];
                var ordered = cuts[i]
                    .Distinct()
                    .OrderBy(p => (double)(p.X - a.X) * (b.X - a.X) + (double)(p.Y - a.Y) * (b.Y - a.Y))
                    .ToList();
                foreach (var (p, q) in ordered.Zip(ordered.Skip(1)))
                {
                    var key = p.X < q.X || (p.X == q.X && p.Y < q.Y) ? (p, q) : (q, p);
                    if (seen.Add(key))
                    {
                        result.Add(new PFLine(p, q));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The points where two segments cross or touch: the crossing point of a proper crossing
        /// (snapped to an end point closer than 1 mm), otherwise every end point lying on the other segment.
        /// </summary>
        private static IEnumerable<IntPoint> Intersections(PFLine s, PFLine t)
        {
            IntPoint p1 = s.Points[0], p2 = s.Points[1], q1 = t.Points[0], q2 = t.Points[1];
            double c1 = Cross(q1, q2, p1), c2 = Cross(q1, q2, p2), c3 = Cross(p1, p2, q1), c4 = Cross(p1, p2, q2);
            if (Math.Sign(c1) * Math.Sign(c2) < 0 && Math.Sign(c3) * Math.Sign(c4) < 0)
            {
                var f = c1 / (c1 - c2);
                var x = p1.X + f * (p2.X - p1.X);
                var y = p1.Y + f * (p2.Y - p1.Y);
                var ends = new[] { p1, p2, q1, q2 };
                var near = ends.Where(e => (e.X - x) * (e.X - x) + (e.Y - y) * (e.Y - y) < 1).ToList();
                yield return near.Any() ? near.First() : Round(x, y);
                yield break;
            }
            foreach (var end in new[] { q1, q2 }.Where(e => OnSegment(e, p1, p2)))
            {
                yield return end;
            }
            foreach (var end in new[] { p1, p2 }.Where(e => OnSegment(e, q1, q2)))
            {
                yield return end;
            }
        }

        private static bool OnSegment(IntPoint p, IntPoint a, IntPoint b)
        {
            return Cross(a, b, p) == 0
                && p.X >= Math.Min(a.X, b.X) && p.X <= Math.Max(a.X, b.X)
                && p.Y >= Math.Min(a.Y, b.Y) && p.Y <= Math.Max(a.Y, b.Y);
        }

        /// <summary>
        /// Cross product of (b - a) and (c - a): positive when a, b, c turn counter-clockwise.
        /// </summary>
        internal static long Cross(IntPoint a, IntPoint b, IntPoint c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        internal static IntPoint Round(double x, double y)
        {
            return new IntPoint((long)Math.Round(x), (long)Math.Round(y));
        }
    }
}
