/*
 * Converts a plan and its drawing into Rhino geometry, pairing each item with object attributes
 * taken from a named document layer. The abstract base holds one list per category and the shared
 * helpers, and RhinoPlan2D's constructor fills every list through a Conversion. Order matters
 * there: RhinoPlanMeta and the conversion field must be set first, because MakeFurniturePoints
 * reads conversion.Rotation and MakeAnnotations reads RhinoPlanMeta.Rooms. Wall hatches are built
 * last from the drawing's wall polygons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Geometry;
using Yolo;
using Yolo.DrawingPlan;
using Yolo.Entities;
using Yolo.Furnishing;
using Yolo.Furnishing.Entities.Block;
using Yolo.PlanLibrary;
using Rhino.DocObjects;
using Rhino.Geometry;
using Transform = Rhino.Geometry.Transform;

namespace RhinoUtils
{
    public abstract class RhinoPlan<T>
    {
        public RhinoPlanMeta RhinoPlanMeta { get; set; }
        public List<Tuple<T, ObjectAttributes>> InteriorWalls { get; set; }
        public List<Tuple<T, ObjectAttributes>> ExteriorWalls { get; set; }
        public List<Tuple<T, ObjectAttributes>> Glass { get; set; }
        public List<Tuple<T, ObjectAttributes>> WindowFrames { get; set; }
        public List<Tuple<T, ObjectAttributes>> ClosetContents { get; set; }
        public List<Tuple<T, ObjectAttributes>> Doors { get; set; }
        public List<Tuple<T, ObjectAttributes>> FurniturePolygons { get; set; }
        public List<Tuple<Point3d, string, ObjectAttributes>> Annotations { get; set; }

        /// <summary>
        /// Each tuple holds the insertion point, furniture type, block identifier (null unless
        /// DynamicFurniture), the full placement transform and the layer attributes.
        /// </summary>
        public List<Tuple<Point3d, FurnitureType, BlockIdentifier, Transform, ObjectAttributes>> FurniturePoints { get; set; }

        /// <summary>
        /// Set by the subclass constructor before any helper runs, because MakeFurniturePoints
        /// reads its Rotation.
        /// </summary>
        protected Conversion conversion;

        /// <summary>
        /// The attributes object is created once and the same instance is shared by every tuple, so
        /// changing one tuple's attributes changes all of them.
        /// </summary>
        protected List<Tuple<T0, ObjectAttributes>> AssignAttributes<T0>(IEnumerable<T0> geometries, string layerName, Rhino.RhinoDoc doc)
        {
            var geometryTuples = new List<Tuple<T0, ObjectAttributes>>();
            var attributes = AttributesFromLayer(layerName, doc);
            foreach (var geometry in geometries)
            {
                geometryTuples.Add(Tuple.Create(geometry, attributes));
            }

            return geometryTuples;
        }

        protected ObjectAttributes AttributesFromLayer(string layerName, Rhino.RhinoDoc doc)
        {
            var layer = doc.Layers.FindName(layerName);
            return AttributesFromLayer(layer);
        }

        /// <summary>
        /// A layer missing from the document gives a default attributes object instead of an error.
        /// </summary>
        protected ObjectAttributes AttributesFromLayer(Rhino.DocObjects.Layer layer)
        {
            if (layer == null)
                return new ObjectAttributes();
            return new ObjectAttributes() { LayerIndex = layer.Index, DisplayOrder = Settings.DrawOrder(layer.Name) };
        }

        /// <summary>
        /// Both layers are looked up once before the loop, and each item picks the door layer when
        /// its name appears in the doors setting. The angle subtracts the rotation of the
        /// conversion field, not of the parameter c.
        /// </summary>
        protected List<Tuple<Point3d, FurnitureType, BlockIdentifier, Transform, ObjectAttributes>> MakeFurniturePoints(Conversion c, List<Yolo.DrawingPlan.FurnitureObject> points, Rhino.RhinoDoc doc)
        {
            string furnitureLayer = "PF_Furniture";
            string doorLayer = "PF_Doors";

            var tuples = new List<Tuple<Point3d, FurnitureType, BlockIdentifier, Transform, ObjectAttributes>>();
            var furnitureAttr = doc.Layers.FindName(furnitureLayer);
            var doorAttr = doc.Layers.FindName(doorLayer);
            foreach (var el in points)
            {
                var layer = Yolo.Settings.Furniture.doors.Contains(el.Name) ? doorAttr : furnitureAttr;
                var attributes = AttributesFromLayer(layer);
                var insertionPoint = c.IntPointToRhinoPoint(el.BasePoint.ToIntPoint());

                var pfrotation = el.Rotation - conversion.Rotation;
                var totalTransform = GetTotalTransform(insertionPoint, pfrotation, el.Mirror);

                BlockIdentifier identifier = el.Name == FurnitureType.DynamicFurniture ? el.Identifier : null;
                tuples.Add(Tuple.Create(insertionPoint, el.Name, identifier, totalTransform, attributes));
            }

            return tuples;
        }

        /// <summary>
        /// Multiply(A, B) applies B first, so a point is mirrored across the YZ plane (x becomes
        /// -x), then rotated about Z by the angle in radians, then translated. For example, with
        /// rotation π/2, a target of (10,0,0) and mirroring, the local point (1,0,0) becomes
        /// (-1,0,0), then (0,-1,0), then (10,-1,0).
        /// </summary>
        protected static Transform GetTotalTransform(Point3d point, double rotation, bool mirroredPoint)
        {
            var fpAlign = Transform.Rotation((rotation), new Point3d(0, 0, 0));
            var moveToCorrectPosition = Transform.Translation(new Vector3d(point.X, point.Y, point.Z));

            var translateAndRotate = Transform.Multiply(moveToCorrectPosition, fpAlign);

            if (mirroredPoint)
            {
                var mirror = Transform.Mirror(new Plane(new Point3d(0, 0, 0), new Vector3d(1, 0, 0)));
                translateAndRotate = Transform.Multiply(translateAndRotate, mirror);
            }

            return translateAndRotate;
        }

        /// <summary>
        /// The rooms argument is only checked for null, and null yields no labels; the labels
        /// themselves come from RhinoPlanMeta.Rooms. Null rooms are logged and skipped.
        /// </summary>
        protected List<Tuple<Point3d, string, ObjectAttributes>> MakeAnnotations(RoomBase[] rooms, string layerName, Rhino.RhinoDoc doc)
        {
            var annos = new List<Tuple<Point3d, string, ObjectAttributes>>();

            var attributes = AttributesFromLayer(layerName, doc);

            for (int i = 0; i < RhinoPlanMeta.Rooms.Length; i++)
            {
                if (rooms == null)
                    continue;

                var room = RhinoPlanMeta.Rooms[i];
                if (room == null)
                {
                    PluginUtils.ErrorLogging.Logger.LogError("Room in makeannotations is null", "TorbeFen");
                    continue;
                }

                var area = room.Area;
                var location = room.Centroid;
                // For example, a "Kitchen" with area 12.3456 becomes "Kitchen", a newline, then
                // "12.35 sqm".
                var text = room.Function + "\n" + Math.Round(area, 2) + " sqm";
                var anno = Tuple.Create(location, text, attributes);

                annos.Add(anno);
            }

            return annos;
        }
    }

    public class RhinoPlan2D : RhinoPlan<Rhino.Geometry.Curve>
    {
        public List<Tuple<Rhino.Geometry.Hatch, ObjectAttributes>> Hatches { get; set; }

        /// <summary>
        /// Fills every category in turn; the order of the first two assignments is required by the
        /// helpers described above.
        /// </summary>
        public RhinoPlan2D(Plan plan, Drawing drawing, Conversion c, Rhino.RhinoDoc doc)
        {
            RhinoPlanMeta = new RhinoPlanMeta(plan, c);
            conversion = c;
            InteriorWalls = AssignAttributes(conversion.PolygonsToCurves(drawing.InteriorWalls), "PF_Walls", doc);
            ExteriorWalls = AssignAttributes(conversion.PolygonsToCurves(drawing.ExteriorWalls), "PF_Walls", doc);
            Glass = AssignAttributes(conversion.PolygonsToCurves(drawing.Glass), "PF_Glass", doc);
            WindowFrames = AssignAttributes(conversion.PolygonsToCurves(drawing.WindowFrames), "PF_WindowFrames", doc);
            ClosetContents = AssignAttributes(conversion.MultiPointToCurves(drawing.ClosetsContents.Select(closet => closet.ToPolyline())), "PF_Furniture", doc);
            FurniturePolygons = AssignAttributes(conversion.PolygonsToCurves(drawing.FurniturePolygons.Select(fp => fp.Polygon)), "PF_Furniture", doc);
            FurniturePoints = MakeFurniturePoints(conversion, drawing.FurniturePoints, doc);
            Doors = AssignAttributes(conversion.MultiPointToCurves(drawing.Doors), "PF_Doors", doc);
            Annotations = MakeAnnotations(plan.GetSplittedRooms().ToArray(), "PF_Annotations", doc);
            Hatches = CreateHatches(drawing, doc);
        }

        /// <summary>
        /// Interior and exterior wall curves go into a single Hatch.Create call with pattern index
        /// 0, rotation 0, scale 1 and tolerance 0.001. Every resulting hatch goes on the PF_Hatches
        /// layer.
        /// </summary>
        internal virtual List<Tuple<Hatch, ObjectAttributes>> CreateHatches(Drawing drawing, Rhino.RhinoDoc doc) 
        {
            List<Rhino.Geometry.Curve> innerWalls = drawing.InteriorWalls
                .Select(w => conversion.PFPolygonToCurve(w)).ToList();
            List<Rhino.Geometry.Curve> exteriorWalls = drawing.ExteriorWalls
                .Select(w => conversion.PFPolygonToCurve(w)).ToList();

            List<Rhino.Geometry.Curve> wallCurves = new List<Rhino.Geometry.Curve>();
            wallCurves.AddRange(innerWalls);
            wallCurves.AddRange(exteriorWalls);

            Rhino.Geometry.Hatch[] hatches = Rhino.Geometry.Hatch.Create(wallCurves, 0, 0, 1, 0.001);
            return AssignAttributes(hatches, "PF_Hatches", doc);
        }

        /// <summary>
        /// Leaves every list, RhinoPlanMeta and conversion null.
        /// </summary>
        public RhinoPlan2D() { }
    }
}
