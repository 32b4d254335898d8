// Stand-in for Rhino's RhinoCommon SDK: the geometry base class and the small geometry kinds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum CurveOffsetCornerStyle
    {
        None = 0,
        Sharp = 1,
        Round = 2,
        Smooth = 3,
        Chamfer = 4
    }

    public enum CurveOrientation
    {
        Undefined = 0,
        Clockwise = -1,
        CounterClockwise = 1
    }

    public enum BrepSolidOrientation
    {
        None = 0,
        Unknown = 2,
        Outward = 1,
        Inward = -1
    }

    public abstract class GeometryBase
    {
        public abstract BoundingBox GetBoundingBox(bool accurate);

        public abstract GeometryBase Duplicate();

        public abstract bool Transform(Transform xform);

        public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));

        public bool Translate(double x, double y, double z) => Transform(Geometry.Transform.Translation(x, y, z));
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; set; }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);

        public override GeometryBase Duplicate() => new Point(Location);

        public override bool Transform(Transform xform)
        {
            var p = Location;
            p.Transform(xform);
            Location = p;
            return true;
        }
    }

    /// <summary>A text annotation; its bounding box is its insertion point (the plane origin).</summary>
    public class TextEntity : GeometryBase
    {
        public Plane Plane { get; set; } = Plane.WorldXY;
        public string PlainText { get; set; } = "";

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Plane.Origin, Plane.Origin);

        public override GeometryBase Duplicate() => new TextEntity { Plane = Plane, PlainText = PlainText };

        public override bool Transform(Transform xform)
        {
            var plane = Plane;
            var origin = plane.Origin;
            origin.Transform(xform);
            var x = plane.XAxis;
            var y = plane.YAxis;
            var z = plane.ZAxis;
            x.Transform(xform);
            y.Transform(xform);
            z.Transform(xform);
            Plane = new Plane { Origin = origin, XAxis = x.Unit(), YAxis = y.Unit(), ZAxis = z.Unit() };
            return true;
        }
    }

    /// <summary>A hatch filling one closed boundary curve.</summary>
    public class Hatch : GeometryBase
    {
        private readonly Curve boundary;

        private Hatch(Curve boundary)
        {
            this.boundary = boundary;
        }

        /// <summary>One hatch per closed curve (open curves are skipped).</summary>
        public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            // The pattern index, rotation, scale and tolerance are ignored, and each closed curve
            // becomes its own hatch. In RhinoCommon they set the hatch pattern and its placement,
            // and a curve nested inside another becomes a hole in it.
            return curves.Where(c => c != null && c.IsClosed)
                .Select(c => new Hatch((Curve)c.Duplicate()))
                .ToArray();
        }

        public override BoundingBox GetBoundingBox(bool accurate) => boundary.GetBoundingBox(accurate);

        public override GeometryBase Duplicate() => new Hatch((Curve)boundary.Duplicate());

        public override bool Transform(Transform xform) => boundary.Transform(xform);
    }

    public class AreaMassProperties
    {
        private AreaMassProperties(double area)
        {
            Area = area;
        }

        /// <summary>Absolute area enclosed in XY.</summary>
        public double Area { get; }

        /// <summary>Null unless the curve is closed.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed)
            {
                return null;
            }
            return new AreaMassProperties(Math.Abs(Polygons.SignedArea(closedPlanarCurve.Vertices)));
        }
    }

    /// <summary>A closed profile extruded along Z (upward for a positive height).</summary>
    public class Extrusion : GeometryBase
    {
        private readonly Brep brep;

        private Extrusion(Brep brep)
        {
            this.brep = brep;
        }

        /// <summary>Null when the profile is not closed; capped or not, the stand-in makes a solid prism.</summary>
        public static Extrusion Create(Curve planarCurve, double height, bool cap)
        {
            if (planarCurve == null || !planarCurve.IsClosed)
            {
                return null;
            }
            var z = planarCurve.PointAtStart.Z;
            var polygon = Polygons.ToPolygon(planarCurve.Vertices);
            return new Extrusion(new Brep(polygon, Math.Min(z, z + height), Math.Abs(height)));
        }

        public Brep ToBrep() => (Brep)brep.Duplicate();

        public override BoundingBox GetBoundingBox(bool accurate) => brep.GetBoundingBox(accurate);

        public override GeometryBase Duplicate() => new Extrusion((Brep)brep.Duplicate());

        public override bool Transform(Transform xform) => brep.Transform(xform);
    }
}
