// Stand-in for Rhino's RhinoCommon SDK: a Brep is a prism (planar XY footprint, bottom z, height).
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;
using NetTopologySuite.Operation.Polygonize;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace Rhino.Geometry
{
    /// <summary>
    /// A prism: a closed planar polygon footprint in XY (outer ring, maybe holes) extruded upward from
    /// a bottom z by a height. Height 0 makes a planar face.
    /// </summary>
    public class Brep : GeometryBase
    {
        private BrepSolidOrientation orientation = BrepSolidOrientation.Outward;

        internal Brep(Polygon footprint, double bottom, double height)
        {
            Footprint = footprint;
            Bottom = bottom;
            Height = height;
        }

        internal Polygon Footprint { get; private set; }
        internal double Bottom { get; private set; }
        internal double Height { get; private set; }
        private double Top => Bottom + Height;

        /// <summary>Outward, Inward once mirrored or flipped; None for a face.</summary>
        public BrepSolidOrientation SolidOrientation => Height > 0 ? orientation : BrepSolidOrientation.None;

        public void Flip()
        {
            orientation = orientation == BrepSolidOrientation.Inward ? BrepSolidOrientation.Outward : BrepSolidOrientation.Inward;
        }

        /// <summary>A prism has no coplanar faces left to merge.</summary>
        public bool MergeCoplanarFaces(double tolerance) => Footprint != null;

        /// <summary>One planar face for a closed curve, at the curve's z; none for an open curve.</summary>
        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance)
        {
            if (inputLoop == null || !inputLoop.IsClosed)
            {
                return new Brep[0];
            }
            return new[] { new Brep(Polygons.ToPolygon(inputLoop.Vertices), inputLoop.PointAtStart.Z, 0) };
        }

        /// <summary>
        /// The footprint cut in plan (x, y; the cutters' z is ignored) into its faces. Dangling cuts cut
        /// nothing; as Rhino does, an empty array when the cuts make fewer than two faces.
        /// </summary>
        public Brep[] Split(IEnumerable<Curve> cutters, double intersectionTolerance)
        {
            var precision = new PrecisionModel(intersectionTolerance > 0 ? 1 / intersectionTolerance : 1e6);
            var lines = cutters
                .Where(c => c != null && c.Vertices.Select(p => (p.X, p.Y)).Distinct().Count() >= 2)
                .Select(c => (NtsGeometry)Polygons.Factory.CreateLineString(c.Vertices.Select(p => new Coordinate(p.X, p.Y)).ToArray()))
                .Append(Footprint.Boundary)
                .ToList();
            var noded = UnaryUnionNG.Union(Polygons.Factory.BuildGeometry(lines), precision);
            var polygonizer = new Polygonizer();
            polygonizer.Add(noded);
            var faces = polygonizer.GetPolygons().OfType<Polygon>()
                .Where(f => f.Area > 0 && Footprint.Contains(f.InteriorPoint))
                .Select(f => new Brep(f, Bottom, Height) { orientation = orientation })
                .ToArray();
            return faces.Length < 2 ? new Brep[0] : faces;
        }

        /// <summary>One LineCurve per edge: the footprint rings (bottom, then top) and, for a prism, the vertical edges.</summary>
        public Curve[] DuplicateEdgeCurves()
        {
            var rings = Polygons.Rings(Footprint).Select(r => r.Coordinates).ToList();
            var levels = Height > 0 ? new[] { Bottom, Top } : new[] { Bottom };
            var edges = levels.SelectMany(z => rings.SelectMany(ring => Enumerable.Range(0, ring.Length - 1)
                .Select(i => new LineCurve(new Point3d(ring[i].X, ring[i].Y, z), new Point3d(ring[i + 1].X, ring[i + 1].Y, z)))));
            if (Height > 0)
            {
                edges = edges.Concat(rings.SelectMany(ring => ring.Take(ring.Length - 1)
                    .Select(c => new LineCurve(new Point3d(c.X, c.Y, Bottom), new Point3d(c.X, c.Y, Top)))));
            }
            return edges.Where(e => e.GetLength() > 0).ToArray<Curve>();
        }

        /// <summary>Prisms with the same z-range merged by footprint union; others kept apart.</summary>
        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance)
        {
            var groups = new List<List<Brep>>();
            foreach (var brep in breps.Where(b => b != null))
            {
                var group = groups.FirstOrDefault(g => Math.Abs(g[0].Bottom - brep.Bottom) <= tolerance && Math.Abs(g[0].Height - brep.Height) <= tolerance);
                if (group == null)
                {
                    groups.Add(new List<Brep> { brep });
                }
                else
                {
                    group.Add(brep);
                }
            }
            return groups.SelectMany(g => Polygons.PolygonsOf(Polygons.Union(g.Select(b => b.Footprint)))
                    .Select(p => new Brep(p, g[0].Bottom, g[0].Height)))
                .ToArray();
        }

        /// <summary>
        /// Each prism of firstSet minus the footprints of the prisms of secondSet that overlap it in z and in
        /// plan (the cut goes through the prism's whole height); an empty array when nothing overlaps, as Rhino does.
        /// </summary>
        public static Brep[] CreateBooleanDifference(IEnumerable<Brep> firstSet, IEnumerable<Brep> secondSet, double tolerance)
        {
            var cutters = secondSet.Where(b => b != null).ToList();
            var results = new List<Brep>();
            var cutAny = false;
            foreach (var brep in firstSet.Where(b => b != null))
            {
                var hits = cutters.Where(c => Math.Min(brep.Top, c.Top) - Math.Max(brep.Bottom, c.Bottom) > tolerance
                        && OverlayNGRobust.Overlay(brep.Footprint, c.Footprint, SpatialFunction.Intersection).Area > tolerance * tolerance)
                    .ToList();
                if (hits.Count == 0)
                {
                    results.Add((Brep)brep.Duplicate());
                    continue;
                }
                cutAny = true;
                var rest = Polygons.Difference(brep.Footprint, Polygons.Union(hits.Select(h => h.Footprint)));
                results.AddRange(Polygons.PolygonsOf(rest).Select(p => new Brep(p, brep.Bottom, brep.Height) { orientation = brep.orientation }));
            }
            return cutAny ? results.ToArray() : new Brep[0];
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            if (Footprint.IsEmpty)
            {
                return BoundingBox.Unset;
            }
            var e = Footprint.EnvelopeInternal;
            return new BoundingBox(new Point3d(e.MinX, e.MinY, Bottom), new Point3d(e.MaxX, e.MaxY, Top));
        }

        public override GeometryBase Duplicate() => new Brep((Polygon)Footprint.Copy(), Bottom, Height) { orientation = orientation };

        /// <summary>Moves the footprint points and the z-range; a mirroring transform turns the brep inward.</summary>
        public override bool Transform(Transform xform)
        {
            var anchor = Footprint.IsEmpty ? new Coordinate(0, 0) : Footprint.Coordinate;
            var bottom = new Point3d(anchor.X, anchor.Y, Bottom);
            var top = new Point3d(anchor.X, anchor.Y, Top);
            bottom.Transform(xform);
            top.Transform(xform);
            var z = Bottom;
            Footprint = Polygons.Map(Footprint, c =>
            {
                var p = new Point3d(c.X, c.Y, z);
                p.Transform(xform);
                return new Coordinate(p.X, p.Y);
            });
            Bottom = Math.Min(bottom.Z, top.Z);
            Height = Math.Abs(top.Z - bottom.Z);
            if (xform.Determinant < 0)
            {
                Flip();
            }
            return true;
        }
    }

    /// <summary>2D polygon work for curves and breps, handed on to NetTopologySuite.</summary>
    internal static class Polygons
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>Shoelace area in XY: positive for counter-clockwise rings.</summary>
        internal static double SignedArea(IList<Point3d> ring)
        {
            var sum = 0.0;
            for (var i = 0; i < ring.Count; i++)
            {
                var a = ring[i];
                var b = ring[(i + 1) % ring.Count];
                sum += a.X * b.Y - b.X * a.Y;
            }
            return sum / 2;
        }

        /// <summary>The polygon bounded by a ring of points (made valid if it crosses itself).</summary>
        internal static Polygon ToPolygon(IEnumerable<Point3d> ring)
        {
            var coordinates = ring.Select(p => new Coordinate(p.X, p.Y)).ToList();
            if (coordinates.Count > 0 && !coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
            {
                coordinates.Add(coordinates[0].Copy());
            }
            if (coordinates.Count < 4)
            {
                return Factory.CreatePolygon();
            }
            var polygon = Factory.CreatePolygon(coordinates.ToArray());
            return polygon.IsValid
                ? polygon
                : PolygonsOf(GeometryFixer.Fix(polygon)).OrderByDescending(p => p.Area).FirstOrDefault() ?? Factory.CreatePolygon();
        }

        internal static NtsGeometry Union(IEnumerable<NtsGeometry> polygons)
        {
            var list = polygons.Where(p => !p.IsEmpty).ToList();
            return list.Count == 0 ? Factory.CreatePolygon() : OverlayNGRobust.Union(list);
        }

        internal static NtsGeometry Difference(NtsGeometry a, NtsGeometry b) =>
            b.IsEmpty ? a : OverlayNGRobust.Overlay(a, b, SpatialFunction.Difference);

        internal static IEnumerable<Polygon> PolygonsOf(NtsGeometry geometry) => Enumerable.Range(0, geometry.NumGeometries)
            .Select(geometry.GetGeometryN)
            .OfType<Polygon>()
            .Where(p => !p.IsEmpty && p.Area > 0);

        internal static IEnumerable<LineString> Rings(Polygon polygon) =>
            polygon.IsEmpty ? Enumerable.Empty<LineString>() : new[] { (LineString)polygon.ExteriorRing }.Concat(polygon.InteriorRings);

        /// <summary>Closed PolylineCurves at height z: exterior rings counter-clockwise, holes clockwise.</summary>
        internal static Curve[] ToCurves(NtsGeometry geometry, double z) => PolygonsOf(geometry)
            .SelectMany(p => Rings(p).Select((ring, i) =>
            {
                var coordinates = ring.Coordinates.ToList();
                if (Orientation.IsCCW(ring.Coordinates) != (i == 0))
                {
                    coordinates.Reverse();
                }
                return (Curve)new PolylineCurve(coordinates.Select(c => new Point3d(c.X, c.Y, z)));
            }))
            .ToArray();

        internal static Polygon Map(Polygon polygon, Func<Coordinate, Coordinate> map)
        {
            if (polygon.IsEmpty)
            {
                return polygon;
            }
            LinearRing MapRing(LineString ring) => Factory.CreateLinearRing(ring.Coordinates.Select(map).ToArray());
            return Factory.CreatePolygon(MapRing(polygon.ExteriorRing), polygon.InteriorRings.Select(MapRing).ToArray());
        }
    }
}
