using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry.Float
{
    /// <summary>
    /// A point with floating point coordinates in millimetres.
    /// </summary>
    public class Point2D
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Rotates this point in place, counter-clockwise about the origin.
        /// </summary>
        public void Rotate(double radians)
        {
            var cos = Math.Cos(radians);
            var sin = Math.Sin(radians);
            var x = X * cos - Y * sin;
            Y = X * sin + Y * cos;
            X = x;
        }
    }

    public class Line2D
    {
        public Point2D Start { get; }
        public Point2D End { get; }

        public Line2D(Point2D start, Point2D end)
        {
            Start = start;
            End = end;
        }
    }

    public class Polyline2D
    {
        public List<Point2D> Points { get; }

        public Polyline2D(IEnumerable<Point2D> points)
        {
            Points = points.ToList();
        }

        /// <summary>
        /// One line per pair of consecutive points.
        /// </summary>
        public List<Line2D> ExplodeToLines()
        {
            return Points.Zip(Points.Skip(1), (a, b) => new Line2D(a, b)).ToList();
        }
    }

    /// <summary>
    /// A closed polygon; the closing point is not repeated.
    /// </summary>
    public class Polygon2D
    {
        public List<Point2D> Points { get; }

        public Polygon2D(IEnumerable<Point2D> points)
        {
            Points = points.ToList();
        }

        /// <summary>
        /// Reverses the points in place when the polygon is clockwise.
        /// </summary>
        public void MakeCCW()
        {
            var doubleArea = Points
                .Select((p, i) => (p, q: Points[(i + 1) % Points.Count]))
                .Sum(e => e.p.X * e.q.Y - e.q.X * e.p.Y);
            if (doubleArea < 0)
            {
                Points.Reverse();
            }
        }
    }
}
