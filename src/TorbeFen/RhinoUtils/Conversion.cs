/*
 * Converts geometry between Rhino's double-precision model space and the planning library's
 * geometry: integer IntPoint/PF types and the Float types. Going into the library, a point is
 * offset by Vector, scaled by the unit system's factor from Settings.rhinoScaleFactors, and
 * rotated by Rotation about the origin. Going back, the point is rotated by -Rotation, divided by
 * the factor and offset by Vector again. Vector and Rotation are settable and shared by every
 * method, so a round trip only returns the starting point if neither changes in between. Integer
 * conversions round to whole units, so detail finer than one library unit is lost.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using ClipperLib;
using Geometry;
using Yolo.PlanLibrary;
using Yolo.Furnishing;
using Yolo.Furnishing.Entities.Block;

using Float = Geometry.Float;

namespace RhinoUtils
{
    /// <summary>
    /// A class used for converting Yolo objects to Rhino geometry.
    /// </summary>
    public class Conversion
    {
        /// <summary>
        /// UnitSystem is fixed at construction and picks the scale factor used by every scalar
        /// conversion.
        /// </summary>
        public UnitSystem UnitSystem { get; }
        /// <summary>
        /// Rotation of the conversion.
        /// Setting this will change the other convert methods.
        /// </summary>
        public double Rotation { get; set; }
        /// <summary>
        /// Vector of the conversion.
        /// Settings this will change the other convert methods.
        /// </summary>
        public Point3d Vector { get; set; }

        public Conversion(UnitSystem unitSystem, Curve rotationGuider)
        {
            // Vector becomes the minimum corner of the guide curve's accurate bounding box.
            // Converted coordinates are therefore relative to that corner, and Rotation stays at
            // zero.
            var bbox = rotationGuider.GetBoundingBox(true);
            this.Vector = bbox.PointAt(0, 0, 0);
            this.UnitSystem = unitSystem;
        }

        public Conversion(UnitSystem unitSystem)
        {
            this.UnitSystem = unitSystem;
            this.Vector = new Point3d(0.0, 0.0, 0.0);
        }

        #region PF -> Rhino

        public IEnumerable<Curve> MultiPointToCurves(IEnumerable<PFMultiPoint> pfMultiPoints)
        {
            foreach (var multiPoint in pfMultiPoints)
            {
                yield return this.PFPolylineToCurve(multiPoint);
            }
        }

        public Curve PFPolylineToCurve(PFMultiPoint multiPoint)
        {
            // The polyline stays open; unlike PFPolygonToCurve, no closing point is appended.
            return PointsToPolylineCurve(GetRhinoPoints(multiPoint).ToList());
        }

        private static PolylineCurve PointsToPolylineCurve(IEnumerable<Point3d> points)
        {
            return new PolylineCurve(points);
        }

        /// <summary>
        /// Make polygon rotated, and then convert it to Rhino curve.
        /// </summary>
        public Curve PFPolygonToCurve(PFPolygon polygon)
        {
            var points = GetRhinoPoints(polygon).ToList();
            // Add last point from original polygon
            points.Add(IntPointToRhinoPoint(polygon.Points.First()));
            return PointsToPolylineCurve(points);
        }

        /// <summary>
        /// Make polygon rotated, and then convert it to Rhino curve.
        /// </summary>
        public Curve PolygonToCurve(Float.Polygon2D polygon)
        {
            var points = polygon.Points
                .Select(Point2DToRhinoPoint)
                .ToList();
            points.Add(points.First()); // close shape
            return PointsToPolylineCurve(points);
        }

        /// <summary>
        /// Lazy: points are converted with the Vector and Rotation current when the sequence is
        /// enumerated.
        /// </summary>
        private IEnumerable<Point3d> GetRhinoPoints(PFMultiPoint multiPoint)
        {
            foreach (var point in multiPoint.Points)
            {
                yield return IntPointToRhinoPoint(point);
            }
        }

        public IEnumerable<Curve> PolygonsToCurves(IEnumerable<PFPolygon> polygons)
        {
            foreach (var polygon in polygons)
            {
                yield return PFPolygonToCurve(polygon);
            }
        }

        #endregion

        #region Rhino -> PF

        public PFPolygon CurveToPolygon(Curve curve)
        {
            // Only segment start points are taken, so the closing point is not duplicated, and the
            // result is forced counter-clockwise.
            var segments = curve.SafeDuplicateSegments();
            var points = GetStartPointsSegments(segments);
            var pfPolygon = new PFPolygon(points);
            pfPolygon.MakeCCW();
            return pfPolygon;
        }

        /// <summary>
        /// Converts TextObject to TextLabel
        /// </summary>
        public TextLabel TextObjectToTextLabel(TextObject t)
        {
            // The insertion point is the center of the text's bounding box, not its anchor point,
            // and it is rounded to integer units.
            var insertPoint = RhinoPointToPFPoint(t.Geometry.GetBoundingBox(false).Center);
            var text = t.DisplayText;
            return new TextLabel(insertPoint, text);
        }

        private PFPoint RhinoPointToPFPoint(Point3d rhinoPoint)
        {
            var point = RhinoPointToIntPoint(rhinoPoint);
            return new PFPoint(point.X, point.Y);
        }

        public Float.Polygon2D CurveToPolygon2D(Curve curve)
        {
            // Unlike CurveToPolygon, this does not make the polygon counter-clockwise; callers
            // such as ConvertInputFloat do that.
            var points = curve.SafeDuplicateSegments()
                .Select(s => s.PointAtStart)
                .ToList()
                .Select(RhinoPointToPoint2D);
            var polygon = new Float.Polygon2D(points);
            return polygon;
        }

        public PFPolyline CurveToPolyline(Curve curve)
        {
            var segments = curve.SafeDuplicateSegments();
            var points = GetStartPointsSegments(segments).ToList();
            // Last point is last segment end, otherwise it is not included
            var last = segments.Last().PointAtEnd;
            points.Add(RhinoPointToIntPoint(last));
            return new PFPolyline(points);
        }

        public PFPolyline PolylineToPolyline(Polyline polyline)
        {
            var points = polyline.Select(RhinoPointToIntPoint);
            return new PFPolyline(points);
        }

        public Float.Polyline2D CurveToPolyline2D(Curve curve)
        {
            var segments = curve.SafeDuplicateSegments();
            var points = segments.Select(s => s.PointAtStart).ToList();
            // Last point is last segment end, otherwise it is not included
            var last = segments.Last().PointAtEnd;
            points.Add(last);
            return new Float.Polyline2D(points.Select(RhinoPointToPoint2D));
        }

        private IEnumerable<IntPoint> GetStartPointsSegments(Curve[] segments)
        {
            foreach (var segment in segments)
            {
                var point = segment.PointAtStart;
                var intPoint = RhinoPointToIntPoint(point);
                yield return intPoint;
            }
        }

        public IntPoint RhinoVectorToIntPoint(Vector3d vector)
        {
            // The vector is treated as a point, so Vector is subtracted from it and Rotation is
            // applied as well.
            return RhinoPointToIntPoint(new Point3d(vector));
        }

        /// <summary>
        /// Converts the rhino point according to the Conversion vector and rotation.
        /// </summary>
        public IntPoint RhinoPointToIntPoint(Point3d point)
        {
            // Z is dropped. For example, with Vector (10,20,0), point (12,20,5) and a factor of
            // 1000, the result before rotation is (2000,0).
            var p = point - Vector;
            var intPoint = new IntPoint(RhinoScalarToYoloScalar(p.X), RhinoScalarToYoloScalar(p.Y));
            // The rotation is about the library origin, which corresponds to Vector in Rhino
            // space.
            var rotation = Geo.RotatePoint(new IntPoint(), intPoint, Rotation);
            return rotation;
        }

        public Float.Point2D RhinoPointToPoint2D(Point3d rhinoPoint)
        {
            var p = rhinoPoint - Vector;
            var x = RhinoScalarToYoloScalarFloat(p.X);
            var y = RhinoScalarToYoloScalarFloat(p.Y);
            var point = new Float.Point2D(x, y);
            point.Rotate(Rotation);
            return point;
        }

        private long RhinoScalarToYoloScalar(double value)
        {
            var scaleFactor = Settings.rhinoScaleFactors[UnitSystem];
            // Math.Round with no mode rounds midpoints to the even neighbour, so 2.5 becomes 2 and
            // 3.5 becomes 4.
            return (long)System.Math.Round(value * scaleFactor);
        }

        private double RhinoScalarToYoloScalarFloat(double value)
        {
            var scaleFactor = Settings.rhinoScaleFactors[UnitSystem];
            return value * scaleFactor;
        }

        #endregion

        #region Yolo -> Rhino

        /// <summary>
        /// Converts the yolo int-point according to the Conversion vector and rotation.
        /// </summary>
        /// <param name="point">The point to convert.</param>
        public Point3d IntPointToRhinoPoint(IntPoint point)
        {
            // This undoes RhinoPointToIntPoint in reverse order: rotate back, then scale, then
            // offset.
            var rotated = Geo.RotatePoint(new IntPoint(), point, -Rotation);

            // Coordinates are rounded to five decimals. Z is always Vector.Z, so every converted
            // point lies at the conversion's height.
            return new Point3d(
                System.Math.Round(YoloScalarToRhinoScalar(rotated.X) + Vector.X, 5),
                System.Math.Round(YoloScalarToRhinoScalar(rotated.Y) + Vector.Y, 5),
                Vector.Z);
        }

        public Point3d Point2DToRhinoPoint(Float.Point2D point)
        {
            var rotated = new Float.Point2D(point.X, point.Y);
            rotated.Rotate(-Rotation);
            // Unlike IntPointToRhinoPoint, no rounding is applied here.
            return new Point3d(
                rotated.X / Settings.rhinoScaleFactors[UnitSystem] + Vector.X,
                rotated.Y / Settings.rhinoScaleFactors[UnitSystem] + Vector.Y,
                Vector.Z);
        }

        public double YoloScalarToRhinoScalar(long value)
        {
            var scaleFactor = Settings.rhinoScaleFactors[UnitSystem];
            // This divides by the same factor that RhinoScalarToYoloScalar multiplies by.
            return value / scaleFactor;
        }

        public IEnumerable<Brep> PolygonsToCappedExtrusions(IEnumerable<PFPolygon> polygons, int height)
        {
            foreach (var polygon in polygons)
            {
                yield return PolygonToCappedExtrusion(polygon, height);
            }
        }

        public IEnumerable<Brep> PolygonsToCappedExtrusions(IEnumerable<PFPolygon> polygons, int height, int zStart)
        {
            foreach (var polygon in polygons)
            {
                yield return PolygonToCappedExtrusion(polygon, height, zStart);
            }
        }

        private Brep PolygonToCappedExtrusion(PFPolygon polygon, int height, int zStart)
        {
            var brep = PolygonToCappedExtrusion(polygon, height);
            // zStart is in library units and is converted before the solid is raised by it.
            brep.Translate(new Vector3d(0, 0, YoloScalarToRhinoScalar(zStart)));
            return brep;
        }

        internal Brep PolygonToCappedExtrusion(PFPolygon polygon, long height)
        {
            var curve = this.PFPolygonToCurve(polygon);
            var extrusionLength = YoloScalarToRhinoScalar(height);
            // The closed curve from PFPolygonToCurve is extruded by height, converted to Rhino
            // units, and capped at both ends.
            return Extrusion.Create(curve, extrusionLength, true).ToBrep();
        }

        #endregion

        public BlockInstance RhinoBlockInstanceToBlockInstance(RhinoObject rhinoObject)
        {
            // The cast throws for any object that is not a block instance.
            var instance = (InstanceObject)rhinoObject;

            // Position, rotation and mirroring are read from the instance transform. Position then
            // goes through the same offset and scaling as any other point.
            RhinoGeometry.GetDeconstructedTransform(instance, out var position, out var rotation, out var mirrored);
            var intPoint = RhinoVectorToIntPoint(position);
            var t = new Geometry.Transform(mirrored, rotation, intPoint);

            // Get all objects in the block
            var objectsInBlock = instance.InstanceDefinition.GetObjects().Select(o => o.Geometry);
            var bbox = RhinoGeometry.CreateBoundingBox(objectsInBlock);
            var flatBlock = RhinoGeometry.IsFlat(bbox);
            var blockName = BlockName(instance.InstanceDefinition.Name);
            return new BlockInstance(new BlockIdentifier(blockName, true, flatBlock), t);
        }

        /// <summary>
        /// If the instance definition name is a FurnitureType, return FurnitureType.ToString(),
        /// otherwise return the name as it is.
        /// </summary>
        private string BlockName(string instanceDefinitionName)
        {
            var furnitureType = Block.FurnitureNameToType(instanceDefinitionName);
            // "PF_X_3D" becomes "X", so the dimension suffix is dropped. Names that do not parse
            // as a furniture type pass through unchanged.
            return furnitureType == FurnitureType.UNDEFINED
                ? instanceDefinitionName
                : furnitureType.ToString();
        }
    }
}
