using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Clipper2Lib;

namespace Geometry
{
    /// <summary>
    /// A point with integer coordinates in millimetres.
    /// </summary>
    public class PFPoint
    {
        public long X { get; }
        public long Y { get; }

        public PFPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public IntPoint ToIntPoint()
        {
            return new IntPoint(X, Y);
        }
    }

    /// <summary>
    /// Base of the point-list shapes (polylines, lines, polygons).
    /// </summary>
    public abstract class PFMultiPoint
    {
        public List<IntPoint> Points { get; }

        protected PFMultiPoint(IEnumerable<IntPoint> points)
        {
            Points = points.ToList();
        }

        /// <summary>
        /// One line per pair of consecutive points.
        /// </summary>
        public virtual List<PFLine> ExplodeToLines()
        {
            return Points.Zip(Points.Skip(1), (a, b) => new PFLine(a, b)).ToList();
        }
    }

    public class PFPolyline : PFMultiPoint
    {
        public PFPolyline(IEnumerable<IntPoint> points)
            : base(points)
        {
        }
    }

    public class PFLine : PFMultiPoint
    {
        public PFLine(IntPoint a, IntPoint b)
            : base(new[] { a, b })
        {
        }

        /// <summary>
        /// Rectangle of the given full width centred on the line; the ends are not extended.
        /// The result is counter-clockwise.
        /// </summary>
        public PFPolygon Thicken(double width)
        {
            var a = Points[0];
            var b = Points[1];
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            var length = Math.Sqrt(dx * dx + dy * dy);
            var scale = length > 0 ? width / 2 / length : 0;
            var nx = -dy * scale;
            var ny = dx * scale;
            return new PFPolygon(new[]
            {
                Geo.Round(a.X - nx, a.Y - ny),
                Geo.Round(b.X - nx, b.Y - ny),
                Geo.Round(b.X + nx, b.Y + ny),
                Geo.Round(a.X + nx, a.Y + ny),
            });
        }

        public PFPolyline ToPolyline()
        {
            return new PFPolyline(Points);
        }
    }

    /// <summary>
    /// A closed polygon; the closing point is not repeated.
    /// </summary>
    public class PFPolygon : PFMultiPoint
    {
        public PFPolygon(IEnumerable<IntPoint> points)
            : base(points)
        {
        }

        /// <summary>
        /// The lines between consecutive points, including the closing segment.
        /// </summary>
        public override List<PFLine> ExplodeToLines()
        {
            var lines = base.ExplodeToLines();
            if (Points.Count > 2)
            {
                lines.Add(new PFLine(Points[Points.Count - 1], Points[0]));
            }
            return lines;
        }

        /// <summary>
        /// Shoelace area, positive when counter-clockwise.
        /// </summary>
        internal double SignedArea()
        {
            double sum = 0;
            for (var i = 0; i < Points.Count; i++)
            {
                var p = Points[i];
                var q = Points[(i + 1) % Points.Count];
                sum += (double)p.X * q.Y - (double)q.X * p.Y;
            }
            return sum / 2;
        }

        /// <summary>
        /// Absolute area in mm^2.
        /// </summary>
        public double Area()
        {
            return Math.Abs(SignedArea());
        }

        /// <summary>
        /// Reverses the points in place when the polygon is clockwise.
        /// </summary>
        public void MakeCCW()
        {
            if (SignedArea() < 0)
            {
                Points.Reverse();
            }
        }

        /// <summary>
        /// Drops repeated and collinear vertices (including spikes) in place.
        /// </summary>
        public void Simplify()
        {
            var changed = true;
            while (changed && Points.Count > 2)
            {
                changed = false;
                for (var i = 0; i < Points.Count && Points.Count > 2; i++)
                {
                    var prev = Points[(i + Points.Count - 1) % Points.Count];
                    var next = Points[(i + 1) % Points.Count];
                    if (Points[i] == prev || Geo.Cross(prev, Points[i], next) == 0)
                    {
                        Points.RemoveAt(i);
                        changed = true;
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// True when the point is inside the polygon or on its boundary.
        /// </summary>
        public bool Contains(IntPoint point)
        {
            return Clipper.PointInPolygon(point.ToPoint64(), this.ToPath64()) != PointInPolygonResult.IsOutside;
        }

        /// <summary>
        /// True when the point lies on the boundary.
        /// </summary>
        public bool Touches(IntPoint point)
        {
            return Clipper.PointInPolygon(point.ToPoint64(), this.ToPath64()) == PointInPolygonResult.IsOn;
        }

        /// <summary>
        /// The area centroid, rounded; the vertex average for a degenerate polygon.
        /// </summary>
        public IntPoint WeightedCentroid()
        {
            double cx = 0, cy = 0, doubleArea = 0;
            for (var i = 0; i < Points.Count; i++)
            {
                var p = Points[i];
                var q = Points[(i + 1) % Points.Count];
                var cross = (double)p.X * q.Y - (double)q.X * p.Y;
                doubleArea += cross;
                cx += (p.X + q.X) * cross;
                cy += (p.Y + q.Y) * cross;
            }
            if (doubleArea == 0)
            {
                return Geo.Round(Points.Average(p => (double)p.X), Points.Average(p => (double)p.Y));
            }
            return Geo.Round(cx / (3 * doubleArea), cy / (3 * doubleArea));
        }

        /// <summary>
        /// This polygon minus the others (Clipper2, NonZero fill: a clockwise polygon among the
        /// others, such as a hole returned by Union(), cancels the area it lies in).
        /// </summary>
        public List<PFPolygon> ClipDifference(IEnumerable<PFPolygon> polygons)
        {
            var subject = new Paths64 { this.ToPath64() };
            var clip = new Paths64(polygons.Select(p => p.ToPath64()));
            var result = Clipper.Difference(subject, clip, FillRule.NonZero);
            // A PFPolygon has no holes: only the outer rings (positive area) are returned, each as its
            // own polygon, and the holes of a result are dropped (so a result with holes covers them).
            return result
                .Where(path => Clipper.Area(path) > 0)
                .Select(path => path.ToPFPolygon())
                .ToList();
        }
    }
}
