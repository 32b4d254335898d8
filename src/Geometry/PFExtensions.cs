using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Clipper2Lib;

namespace Geometry
{
    /// <summary>
    /// Extensions on points and polygons, and the conversions to Clipper2.
    /// </summary>
    public static class PFExtensions
    {
        public static PFPoint ToPFPoint(this IntPoint point)
        {
            return new PFPoint(point.X, point.Y);
        }

        /// <summary>
        /// Clipper2 union with NonZero fill. Outer rings come back counter-clockwise and holes
        /// clockwise (as Clipper2 gives them), so that ClipDifference with the result keeps the holes open.
        /// </summary>
        public static List<PFPolygon> Union(this IEnumerable<PFPolygon> polygons)
        {
            var paths = new Paths64(polygons.Select(p => p.ToPath64()));
            return Clipper.Union(paths, FillRule.NonZero)
                .Select(path => path.ToPFPolygon())
                .ToList();
        }

        /// <summary>
        /// Axis-aligned, counter-clockwise squares of side 2 * halfWidth centred on each point.
        /// </summary>
        public static IEnumerable<PFPolygon> CreateSquares(this IEnumerable<IntPoint> points, double halfWidth)
        {
            return points.Select(p => new PFPolygon(new[]
            {
                Geo.Round(p.X - halfWidth, p.Y - halfWidth),
                Geo.Round(p.X + halfWidth, p.Y - halfWidth),
                Geo.Round(p.X + halfWidth, p.Y + halfWidth),
                Geo.Round(p.X - halfWidth, p.Y + halfWidth),
            }));
        }

        internal static Point64 ToPoint64(this IntPoint point)
        {
            return new Point64(point.X, point.Y);
        }

        internal static Path64 ToPath64(this PFMultiPoint multiPoint)
        {
            return new Path64(multiPoint.Points.Select(p => p.ToPoint64()));
        }

        internal static PFPolygon ToPFPolygon(this Path64 path)
        {
            return new PFPolygon(path.Select(p => new IntPoint(p.X, p.Y)));
        }
    }
}
