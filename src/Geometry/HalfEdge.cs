using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;

namespace Geometry
{
    /// <summary>
    /// Half-edge structure of a planar graph of lines that meet only at their end points
    /// (see Geo.SplitLinesWithEachOther). Vertices are the distinct end points; each line gives
    /// two opposite half-edges.
    /// </summary>
    public class HalfEdge
    {
        private class Edge
        {
            public IntPoint Origin;
            public double Angle;
            public Edge Twin;
            public Edge Next;
        }

        private readonly List<Edge> edges = new List<Edge>();

        public HalfEdge(IEnumerable<PFLine> lines)
        {
            var pairs = lines
                .Select(l => (l.Points[0], l.Points[1]))
                .Where(p => p.Item1 != p.Item2)
                .Select(p => p.Item1.X < p.Item2.X || (p.Item1.X == p.Item2.X && p.Item1.Y < p.Item2.Y) ? p : (p.Item2, p.Item1))
                .Distinct();
            foreach (var (a, b) in pairs)
            {
                var forward = CreateEdge(a, b);
                var backward = CreateEdge(b, a);
                forward.Twin = backward;
                backward.Twin = forward;
                edges.Add(forward);
                edges.Add(backward);
            }

            // At each vertex the outgoing half-edges are sorted counter-clockwise; the half-edge after
            // u->v is the one just clockwise of v->u, so that every face is walked with it on the left.
            foreach (var outgoing in edges.GroupBy(e => e.Origin))
            {
                var sorted = outgoing.OrderBy(e => e.Angle).ToList();
                for (var i = 0; i < sorted.Count; i++)
                {
                    sorted[i].Twin.Next = sorted[(i + sorted.Count - 1) % sorted.Count];
                }
            }
        }

        private static Edge CreateEdge(IntPoint origin, IntPoint target)
        {
            return new Edge
            {
                Origin = origin,
                Angle = Math.Atan2(target.Y - origin.Y, target.X - origin.X),
            };
        }

        /// <summary>
        /// The bounded faces of the graph as counter-clockwise polygons. Unbounded (negative area)
        /// faces are dropped; a dangling edge is walked on both sides within its face.
        /// </summary>
        public List<PFPolygon> ConstructInternalPolygons()
        {
            var visited = new HashSet<Edge>();
            var polygons = new List<PFPolygon>();
            foreach (var start in edges.Where(e => !visited.Contains(e)))
            {
                var points = new List<IntPoint>();
                var edge = start;
                while (visited.Add(edge))
                {
                    points.Add(edge.Origin);
                    edge = edge.Next;
                }
                var polygon = new PFPolygon(points);
                if (polygon.SignedArea() > 0)
                {
                    polygons.Add(polygon);
                }
            }
            return polygons;
        }
    }
}
