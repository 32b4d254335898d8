/*
 * Checks the 2D Rhino output built from a plan and its drawing, in two variants. RhinoPlan2D is
 * given a document and takes object attributes from its layers; RhinoPlan2DGH is given none.
 * TwoRoomPlan, Rectangle and Document are internal so RhinoPlan3DTests can reuse them through a
 * static using. The tests pin the room labels and their areas inside the walls, the attributes
 * each layer lends, and how furniture points and polylines are placed and filtered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;
using Yolo.DrawingPlan;
using Yolo.Entities;
using Yolo.Furnishing;
using Yolo.Furnishing.Entities.Block;

namespace RhinoUtils.Tests
{
    public class RhinoPlan2DTests
    {
        internal static PFPolygon Rectangle(long x0, long y0, long x1, long y1)
        {
            // Corners run (x0, y0), (x1, y0), (x1, y1), (x0, y1), which is counter-clockwise when
            // x0 < x1 and y0 < y1.
            return new PFPolygon(new[] { new IntPoint(x0, y0), new IntPoint(x1, y0), new IntPoint(x1, y1), new IntPoint(x0, y1) });
        }

        /// <summary>
        /// A 10 m x 8 m plan split by one interior wall at x = 6 m, and its walls drawn.
        /// </summary>
        internal static (Plan, Drawing) TwoRoomPlan()
        {
            // Values are in millimetres; walls are thickened to 300 outside and 100 inside, half
            // of each reaching into the rooms, which is what the areas checked below subtract.
            var boundary = Rectangle(0, 0, 10000, 8000);
            var wall = new PFLine(new IntPoint(6000, 0), new IntPoint(6000, 8000));
            var rooms = new List<RoomBase> { new RoomBase("Living", Rectangle(0, 0, 6000, 8000)), new RoomBase("Bed", Rectangle(6000, 0, 10000, 8000)) };
            // FitScore 0.75 is read back below as the plan meta score.
            var plan = new Plan(new Yolo.PlanLibrary.Meta.Meta { FitScore = 0.75 }, boundary, new List<PFLine> { wall }, rooms);
            var drawing = new Drawing();
            drawing.ExteriorWalls.AddRange(boundary.ExplodeToLines().Select(line => line.Thicken(300)));
            drawing.InteriorWalls.Add(wall.Thicken(100));
            return (plan, drawing);
        }

        internal static RhinoDoc Document(params string[] layers)
        {
            // The expected layer indices assume the headless document already holds one layer at
            // index 0, so the layers named here get 1, 2, 3 in the order given.
            var doc = RhinoDoc.CreateHeadless(null);
            foreach (var layer in layers)
            {
                doc.Layers.Add(new Layer { Name = layer });
            }
            return doc;
        }

        private static FurnitureObject Furniture(FurnitureType type, double rotation = 0, bool mirror = false)
        {
            // Every object shares this block identifier, base point (3000, 2000) and three-point
            // polyline, so the tests vary only type, rotation and mirror.
            var identifier = new BlockIdentifier("Chair", true, true);
            var polyline = new PFPolyline(new[] { new IntPoint(0, 0), new IntPoint(500, 0), new IntPoint(500, 500) });
            return new FurnitureObject { Name = type, BasePoint = new PFPoint(3000, 2000), Rotation = rotation, Mirror = mirror, Identifier = identifier, Polylines = new List<PFPolyline> { polyline } };
        }

        [Fact]
        public void RoomsAreAnnotatedWithTheirAreaWithoutWalls()
        {
            var (plan, drawing) = TwoRoomPlan();
            var plan2D = new RhinoPlan2D(plan, drawing, new Conversion(UnitSystem.Millimeters), Document());

            // (6000 - 150 - 50) x (8000 - 300) and (4000 - 150 - 50) x (8000 - 300)
            Assert.Equal(new[] { "Living\n44.66 sqm", "Bed\n29.26 sqm" }, plan2D.Annotations.Select(a => a.Item2));
            // The label sits at the centre of the room inside the walls: x from 150 to 5950 gives
            // 3050, y from 150 to 7850 gives 4000.
            Assert.Equal(new Point3d(3050, 4000, 0), plan2D.Annotations[0].Item1);
            Assert.Equal(0.75, plan2D.RhinoPlanMeta.Score);
            // The interior curve is checked by its area to the nearest whole square millimetre.
            Assert.Equal(44.66e6, AreaMassProperties.Compute(plan2D.RhinoPlanMeta.Rooms[0].InteriorCurve).Area, 0);
            Assert.Equal(5, plan2D.Hatches.Count);

            var planGH = new RhinoPlan2DGH(plan, drawing, new Conversion(UnitSystem.Meters));
            Assert.Equal(new[] { "Living\n44.66 sqm", "Bed\n29.26 sqm" }, planGH.Annotations.Select(a => a.Item2));
            // The Bed centre in metres: x from 6.05 to 9.85 gives 7.95.
            Assert.Equal(new Point3d(7.95, 4, 0), planGH.Annotations[1].Item1);
            // One exterior wall per thickened side of the boundary.
            Assert.Equal(4, planGH.ExteriorWalls.Count);
        }

        [Fact]
        public void GeometryTakesTheAttributesOfItsLayer()
        {
            var (plan, drawing) = TwoRoomPlan();
            // A glass pane straddling the bottom edge; no glass layer is added to the document.
            drawing.Glass.Add(Rectangle(2000, -50, 3000, 50));
            var doc = Document(Settings.layerHatches, Settings.layerWalls, Settings.layerAnnotations);
            var plan2D = new RhinoPlan2D(plan, drawing, new Conversion(UnitSystem.Millimeters), doc);

            // Walls take layer 2, the second added, hatches layer 1 and annotations layer 3;
            // hatches alone get display order -1.
            Assert.All(plan2D.InteriorWalls.Concat(plan2D.ExteriorWalls), w => Assert.Equal((2, 0), (w.Item2.LayerIndex, w.Item2.DisplayOrder)));
            Assert.All(plan2D.Hatches, h => Assert.Equal((1, -1), (h.Item2.LayerIndex, h.Item2.DisplayOrder)));
            Assert.All(plan2D.Annotations, a => Assert.Equal((3, 0), (a.Item3.LayerIndex, a.Item3.DisplayOrder)));
            // no PF_Glass layer in the document: default attributes
            Assert.Equal((0, 0), (plan2D.Glass.Single().Item2.LayerIndex, plan2D.Glass.Single().Item2.DisplayOrder));
        }

        [Fact]
        public void FurniturePointsArePlacedOnTheirLayerWithTheirTransform()
        {
            var (plan, drawing) = TwoRoomPlan();
            var conversion = new Conversion(UnitSystem.Millimeters) { Rotation = 0.5 };
            drawing.FurniturePoints.Add(Furniture(FurnitureType.Door));
            drawing.FurniturePoints.Add(Furniture(FurnitureType.BedDouble, Math.PI / 2 + 0.5, true));
            drawing.FurniturePoints.Add(Furniture(FurnitureType.DynamicFurniture));
            drawing.FurniturePoints.Add(Furniture(FurnitureType.ImportedBlocks));
            var doc = Document(Settings.layerFurniture, Settings.layerDoors);
            var points = new RhinoPlan2D(plan, drawing, conversion, doc).FurniturePoints;

            // The door goes to the doors layer, index 2; all other types go to the furniture
            // layer, index 1.
            Assert.Equal(new[] { 2, 1, 1, 1 }, points.Select(p => p.Item5.LayerIndex));
            var bed = points[1];
            // The insertion point is the base point passed through the conversion.
            Assert.Equal(conversion.IntPointToRhinoPoint(new IntPoint(3000, 2000)), bed.Item1);
            // mirrored in x, then turned a quarter: (1, 0) goes to (0, -1) from the insertion point
            var end = new Point3d(1, 0, 0);
            end.Transform(bed.Item4);
            Assert.True(end.DistanceTo(bed.Item1 + new Vector3d(0, -1, 0)) < 1e-9);
            // Item3 is set only for the dynamic furniture in the 2D variant, and only for the
            // imported blocks in the GH variant.
            Assert.Equal(new[] { false, false, true, false }, points.Select(p => p.Item3 != null));

            var pointsGH = new RhinoPlan2DGH(plan, drawing, conversion).FurniturePoints;
            Assert.Equal(new[] { false, false, false, true }, pointsGH.Select(p => p.Item3 != null));
            // Without a document the GH variant has no attributes to give.
            Assert.All(pointsGH, p => Assert.Null(p.Item5));
        }

        [Fact]
        public void FurniturePolylinesLeaveDoorsOut()
        {
            var (plan, drawing) = TwoRoomPlan();
            var planGH = new RhinoPlan2DGH(plan, drawing, new Conversion(UnitSystem.Meters));
            var furniture = new List<FurnitureObject> { Furniture(FurnitureType.Door), Furniture(FurnitureType.Toilet), Furniture(FurnitureType.Bathtub) };

            var curves = planGH.FurniturePolylines(furniture).ToList();
            // Door, toilet and bathtub go in; the door is left out.
            Assert.Equal(2, curves.Count);
            // The end is the polyline's own (500, 500) in metres, not moved to the base point.
            Assert.Equal(new Point3d(0.5, 0.5, 0), curves[0].PointAtEnd);
        }
    }
}
