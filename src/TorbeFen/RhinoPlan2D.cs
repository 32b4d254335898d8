/*
 * Builds the 2D form of a plan as Rhino geometry. The constructor converts each geometry group of
 * a drawing into curves, pairing every curve with null attributes. It turns furniture objects into
 * base points with transforms and builds room captions from the room data computed by
 * RhinoPlanMeta. The order of assignments matters: the conversion field must be set before the
 * furniture points are built, and RhinoPlanMeta before the annotations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Yolo.Drawing;
using Yolo.DrawingPlan;
using Yolo.Entities;
using Yolo.Furnishing;
using Yolo.Furnishing.Entities.Block;

namespace RhinoUtils
{
    public class RhinoPlan2DGH : RhinoPlan2D
    {
        public RhinoPlan2DGH(Plan plan, Drawing drawing, Conversion c)
        {
            RhinoPlanMeta = new RhinoPlanMeta(plan, c);
            // MakeFurniturePoints reads conversion.Rotation from this field, so it must be
            // assigned before that call.
            conversion = c;
            // since no document is used for baking, the attribute here does not matter 
            InteriorWalls = conversion.PolygonsToCurves(drawing.InteriorWalls).Select(p => Tuple.Create(p, (ObjectAttributes) null)).ToList();
            ExteriorWalls = conversion.PolygonsToCurves(drawing.ExteriorWalls).Select(p => Tuple.Create(p, (ObjectAttributes) null)).ToList();
            Glass = conversion.PolygonsToCurves(drawing.Glass).Select(p => Tuple.Create(p, (ObjectAttributes) null)).ToList();
            WindowFrames = conversion.PolygonsToCurves(drawing.WindowFrames).Select(p => Tuple.Create(p, (ObjectAttributes) null)).ToList();
            ClosetContents = conversion.MultiPointToCurves(drawing.ClosetsContents).Select(p => Tuple.Create(p, (ObjectAttributes)null)).ToList();
            FurniturePolygons = conversion.PolygonsToCurves(drawing.FurniturePolygons.Select(fp => fp.Polygon)).Select(p => Tuple.Create(p, (ObjectAttributes)null)).ToList();
            FurniturePoints = MakeFurniturePoints(conversion, drawing.FurniturePoints);
            Doors = conversion.MultiPointToCurves(drawing.Doors).Select(p => Tuple.Create(p, (ObjectAttributes) null)).ToList();
            // Runs last because it reads the rooms from the RhinoPlanMeta created above.
            Annotations = MakeAnnotations();
        }

        /// <summary>
        /// Makes one caption per room, placed at the room's centroid, with null attributes. Null
        /// rooms, which RhinoPlanMeta leaves where walls cover the whole room, are skipped.
        /// Example: Function "Kitchen" and Area 12.3456 give "Kitchen\n12.35 sqm". The number is
        /// formatted with the current culture.
        /// </summary>
        protected List<Tuple<Point3d, string, ObjectAttributes>> MakeAnnotations()
        {
            var rooms = RhinoPlanMeta.Rooms;
            List<Tuple<Point3d, string, ObjectAttributes>> annotations = new List<Tuple<Point3d, string, ObjectAttributes>>();
            if (rooms == null)
            {
                return annotations;
            }

            foreach (var room in rooms)
            {
                if (room != null)
                {
                    double area    = room.Area;
                    Point3d point3d = room.Centroid;
                    string caption = room.Function + "\n" + System.Math.Round(area, 2) + " sqm";
                    annotations.Add(Tuple.Create<Point3d, string, ObjectAttributes>(point3d, caption, null));
                }
            }

            return annotations;
        }
        
        /// <summary>
        /// For each furniture object, converts the base point to a Rhino point and makes the
        /// rotation relative to the conversion. For example, 90 minus a conversion rotation of 30
        /// gives 60. It then combines the point, the rotation and the mirror flag through
        /// GetTotalTransform. Only ImportedBlocks entries carry their block identifier; all others
        /// get null, and attributes are always null.
        /// </summary>
        private List<Tuple<Point3d, FurnitureType, BlockIdentifier, Transform, ObjectAttributes>> MakeFurniturePoints(Conversion c, List<FurnitureObject> points)
        {
            List<Tuple<Point3d, FurnitureType, BlockIdentifier, Transform, ObjectAttributes>> rhinoPoints = new List<Tuple<Point3d, FurnitureType, BlockIdentifier, Transform, ObjectAttributes>>();
            foreach (FurnitureObject furnitureObject in points)
            {
                ObjectAttributes attributes = null;
                Point3d basePoint = c.IntPointToRhinoPoint(furnitureObject.BasePoint.ToIntPoint());
                double rotation = furnitureObject.Rotation - conversion.Rotation;      // angles need to be y up for transformation
                Transform transform = GetTotalTransform(basePoint, rotation, furnitureObject.Mirror);
                BlockIdentifier blockIdentifier = null;

                if (furnitureObject.Name == FurnitureType.ImportedBlocks)
                {
                    blockIdentifier = furnitureObject.Identifier;
                }
                rhinoPoints.Add(Tuple.Create(basePoint, furnitureObject.Name, blockIdentifier, transform, attributes));
            }
            return rhinoPoints;
        }

        /// <summary>
        /// An iterator: nothing runs until the result is enumerated, and then curves are yielded
        /// lazily in input order. A null list therefore throws on enumeration, not at the call.
        /// </summary>
        public IEnumerable<Curve> FurniturePolylines(List<FurnitureObject> furniturePoints)
        {
            foreach (FurnitureObject block in furniturePoints)
            {
                // doors are not imported as polylines
                if (!Yolo.Settings.Furniture.doors.Contains(block.Name))
                {
                    var polylines = block.Polylines;

                    var curves = conversion.MultiPointToCurves(polylines);
                    foreach (var crv in curves)
                    {
                        yield return crv;
                    }
                }
            }
        }
    }
}
