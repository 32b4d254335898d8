/*
 * Builds the 3D form of a plan as Breps placed on document layers. Walls are extruded to the
 * chosen wall height, merged with wall pieces above doors by a boolean union, and cleaned of
 * coplanar faces. Furniture bases are extruded, and the kitchen pieces have cutter boxes
 * subtracted. These boxes come from block definitions in the RhinoDoc, which also supplies the
 * tolerance and the layer attributes. The constructor order matters: FurniturePoints must exist
 * before GetKitchenCutters, and the cutters must exist before MakeFurniturePolyBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using PluginUtils.ErrorLogging;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Transform = Rhino.Geometry.Transform;
using Yolo.Drawing;
using Yolo.DrawingPlan;
using Yolo.Entities;
using Yolo.Furnishing;
using Yolo.Furnishing.Entities.Block;
using Yolo.PlanLibrary;
using Yolo.Settings;
using Drawing = Yolo.DrawingPlan.Drawing;

namespace RhinoUtils
{
    public class RhinoPlan3D : RhinoPlan<Brep>
    {
        /// <summary>
        /// One box Brep per kitchen-cutter furniture point; it stays empty when there are none.
        /// </summary>
        private List<Brep> KitchenCutters { get; set; }

        public RhinoPlan3D(Plan plan, Drawing drawing, Conversion c, RhinoDoc doc)
        {
            RhinoPlanMeta = new RhinoPlanMeta(plan, c);
            conversion = c;
            InteriorWalls = MakeWalls(drawing.InteriorWalls, drawing.InteriorWallsAboveDoors, doc);
            ExteriorWalls = MakeWalls(drawing.ExteriorWalls, drawing.ExteriorWallsAboveDoors, doc);
            // Glass is extruded to the full selected wall height.
            Glass = AssignAttributes(conversion.PolygonsToCappedExtrusions(drawing.Glass,CustomSettingsPresenter.CustomSettings.SelectedWallHeight), Settings.layerGlass, doc);
            FurniturePoints = MakeFurniturePoints(conversion, drawing.FurniturePoints, doc);

            // Must follow the FurniturePoints assignment above and precede MakeFurniturePolyBase,
            // which subtracts these cutters.
            GetKitchenCutters(doc);
            MakeFurniturePolyBase(drawing.FurniturePolygons, doc);
            Annotations = MakeAnnotations(plan.GetSplittedRooms().ToArray(), Settings.layerAnnotations, doc); 
        }

        /// <summary>
        /// retrieves the blocks representing kitchencutters to remove these geometries from the extrusions
        /// </summary>
        /// <param name="doc"></param>
        private void GetKitchenCutters(RhinoDoc doc)
        {
            KitchenCutters = new List<Brep>();

            // collect all kitchencutters from furniturepoints and assign the biggest blocks
            foreach (Tuple<Point3d, FurnitureType, BlockIdentifier, Transform, ObjectAttributes> furniturePoint in
                    FurniturePoints.Where(p => p.Item2 == FurnitureType.KitchenCutterRectangle || p.Item2 == FurnitureType.KitchenCutterCircle))
            {

                // The definition name is built from the enum name; for example,
                // KitchenCutterRectangle gives "PF_KitchenCutterRectangle_3D". That definition
                // must exist in the document and hold at least one object.
                var blocks = doc.InstanceDefinitions.Find("PF_" + furniturePoint.Item2 + "_3D").GetObjects().Select(obj => obj.Geometry.GetBoundingBox(true));

                // Keeps the bounding box with the largest volume among the definition's objects;
                // the others are ignored.
                BoundingBox boxByVolume = blocks.OrderByDescending(b => b.Volume).First();
                BoundingBox box = new BoundingBox(boxByVolume.Min, boxByVolume.Max);
                Brep brep = box.ToBrep();
                brep.Transform(furniturePoint.Item4);
                // Ensures the box is an outward-facing solid before it is used as a cutter in the
                // boolean difference.
                if (brep.SolidOrientation == BrepSolidOrientation.Inward)
                {
                    brep.Flip();
                }
                KitchenCutters.Add(brep);
            }
        }

        /// <summary>
        /// Hanging rails are extruded to closet height and left uncut, while every other polygon
        /// gets kitchen height and has the cutters subtracted. A null extrusion is logged and
        /// dropped. A null or empty difference result keeps the uncut extrusion, so one polygon can
        /// give one Brep or several.
        /// </summary>
        private void MakeFurniturePolyBase(List<FurniturePolygon> drawingFurniturePolygons, RhinoDoc doc)
        {
            List<Brep> extrusions = new List<Brep>();
            foreach (FurniturePolygon furniturePolygon in drawingFurniturePolygons)
            {
                long extrusionHeight = furniturePolygon.Name == FurnitureType.HangingRail
                    ? Yolo.Settings.Drawing.closetHeight
                    : Yolo.Settings.Drawing.kitchenHeight;
                Brep cylinder = conversion.PolygonToCappedExtrusion(furniturePolygon.Polygon, extrusionHeight);

                // identify if polygon is kitchen and cut geometry at intersection points of kitchencutters
                if (cylinder == null)
                {
                    PluginUtils.ErrorLogging.Logger.LogError("extrusion in makefurniturepolybase is null", "TorbeFen");
                    continue;
                }

                if (furniturePolygon.Name != FurnitureType.HangingRail)
                {
                    // Uses the document's absolute tolerance, unlike the fixed tolerance of the
                    // wall union.
                    Brep[] result = Brep.CreateBooleanDifference(new List<Brep> { cylinder }, KitchenCutters, doc.ModelAbsoluteTolerance);
                    if (result == null)
                    {
                        PluginUtils.ErrorLogging.Logger.LogError("diff in makefurniturepolybase is null", "TorbeFen");
                        extrusions.Add(cylinder);
                        continue;
                    }
                    
                    if (result.Length == 0)            // difference fails on very thin kitchen areas, since there is no intersection
                        extrusions.Add(cylinder);
                    else
                        extrusions.AddRange(result);   
                }
                else
                {
                    extrusions.Add(cylinder);
                }
            }
            FurniturePolygons = AssignAttributes(extrusions, Settings.layerFurniture, doc);
        }

        /// <summary>
        /// merges coplanar faces, assembles two group of walls 
        /// both receiving default extrusion form, one being extended
        /// </summary>
        /// <param name="drawingInteriorWalls"></param>
        /// <param name="drawingInteriorWallsAboveDoors"></param>
        /// <returns></returns>
        private List<Tuple<Brep, ObjectAttributes>> MakeWalls(IEnumerable<PFPolygon> drawingInteriorWalls, List<PFPolygon> drawingInteriorWallsAboveDoors, RhinoDoc doc)
        {
            var extrusions = new List<Brep>();
            extrusions.AddRange(conversion.PolygonsToCappedExtrusions(drawingInteriorWalls,CustomSettingsPresenter.CustomSettings.SelectedWallHeight));
            
            //add walls which are above doors
            int wallAboveDoorsHeight = CustomSettingsPresenter.CustomSettings.SelectedWallHeight - 2050;
            if (wallAboveDoorsHeight > 0)
                extrusions.AddRange(conversion.PolygonsToCappedExtrusions(drawingInteriorWallsAboveDoors,wallAboveDoorsHeight, 2050));

            // The union tolerance is fixed at 0.001. If the union returns null, the failure is
            // logged and the separate extrusions are kept un-unioned.
            Brep[] results = Brep.CreateBooleanUnion(extrusions, 0.001);
            if (results == null)
            {
                Logger.LogError("Boolean Union in Rhinoplan3d.MakeWalls failed, no exception created.", "TorbeFen");
                results = extrusions.ToArray();
            }
            // sometimes extrusions create faces that are coplanar, but which are not merged
            foreach (Brep brep in results)
            {
                // Each Brep is changed in place, with a tolerance of 1.0.
                brep.MergeCoplanarFaces(1.0);
            }
            
            return AssignAttributes(results, Settings.layerWalls, doc);
        }
    }
}
