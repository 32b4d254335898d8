/*
 * Checks the 3D Rhino output: RhinoPlan3D and RhinoPlan3DGH turn the drawing's walls and furniture
 * outlines into Breps, which the tests judge by their bounding boxes. It reuses TwoRoomPlan,
 * Rectangle and Document from RhinoPlan2DTests. One test covers wall heights, the band of wall
 * above a door and the height read from the shared custom settings. The other covers kitchen
 * counters split where a cutter block from the document stands.
 */
using System.Linq;
using Geometry;
using Rhino;
using Rhino.Geometry;
using Xunit;
using Yolo.DrawingPlan;
using Yolo.Furnishing;
using Yolo.Settings;
using static RhinoUtils.Tests.RhinoPlan2DTests;

namespace RhinoUtils.Tests
{
    public class RhinoPlan3DTests
    {
        private static (double, double) ZRange(Brep brep)
        {
            // The tight box gives the exact bottom and top heights of the Brep.
            var box = brep.GetBoundingBox(true);
            return (box.Min.Z, box.Max.Z);
        }

        [Fact]
        public void WallsReachTheWallHeightAndWallsAboveDoorsStartAtDoorHeight()
        {
            var (plan, drawing) = TwoRoomPlan();
            // A 100 x 900 piece of the interior wall that lies above a door.
            drawing.InteriorWallsAboveDoors.Add(Rectangle(2950, 1000, 3050, 1900));
            var conversion = new Conversion(UnitSystem.Millimeters);
            var doc = Document(Settings.layerWalls, Settings.layerAnnotations);

            var plan3D = new RhinoPlan3D(plan, drawing, conversion, doc);
            // All exterior walls come back as one Brep from 0 to 2600.
            Assert.Equal((0, 2600), ZRange(plan3D.ExteriorWalls.Single().Item1));
            // The wall runs the full 2600; the piece above the door starts at 2050.
            Assert.Equal(new[] { (0.0, 2600.0), (2050.0, 2600.0) }, plan3D.InteriorWalls.Select(w => ZRange(w.Item1)));
            Assert.All(plan3D.InteriorWalls, w => Assert.Equal(1, w.Item2.LayerIndex));
            Assert.Equal(new[] { "Living\n44.66 sqm", "Bed\n29.26 sqm" }, plan3D.Annotations.Select(a => a.Item2));

            // CustomSettings is shared state, so the height is put back to 2600 in finally and a
            // failed assertion cannot leave other tests with low walls.
            var settings = CustomSettingsPresenter.CustomSettings;
            try
            {
                settings.SelectedWallHeight = 2050;
                var lowWalls = new RhinoPlan3DGH(plan, drawing, conversion, doc);
                // At 2050 the piece above the door has no height left, and only one interior wall
                // is expected.
                Assert.Equal((0, 2050), ZRange(lowWalls.InteriorWalls.Single().Item1));
            }
            finally
            {
                settings.SelectedWallHeight = 2600;
            }
        }

        [Fact]
        public void KitchenCountersAreCutWhereACutterStands()
        {
            var (plan, drawing) = TwoRoomPlan();
            drawing.FurniturePolygons.Add(new FurniturePolygon(FurnitureType.KitchenLine, Rectangle(500, 0, 3500, 600)));
            drawing.FurniturePolygons.Add(new FurniturePolygon(FurnitureType.KitchenLine, Rectangle(500, 5000, 3500, 5600)));
            drawing.FurniturePolygons.Add(new FurniturePolygon(FurnitureType.HangingRail, Rectangle(4000, 0, 5000, 600)));
            // One cutter stands in the first counter at x = 2000; the other stands in the hanging
            // rail, not in a counter.
            drawing.FurniturePoints.Add(new FurnitureObject { Name = FurnitureType.KitchenCutterRectangle, BasePoint = new PFPoint(2000, 300) });
            drawing.FurniturePoints.Add(new FurnitureObject { Name = FurnitureType.KitchenCutterRectangle, BasePoint = new PFPoint(4500, 300) });
            // the user's document holds the cutter block: a sink 500 mm wide, deeper than the counter
            var doc = Document(Settings.layerFurniture);
            // 500 wide from -250 to 250, and 800 deep against the 600 of the counters.
            var sink = new BoundingBox(new Point3d(-250, -400, 0), new Point3d(250, 400, 1000)).ToBrep();
            doc.InstanceDefinitions.Add("PF_KitchenCutterRectangle_3D", "sink", Point3d.Origin, new GeometryBase[] { sink });

            var furniture = new RhinoPlan3D(plan, drawing, new Conversion(UnitSystem.Millimeters), doc).FurniturePolygons;

            var boxes = furniture.Select(f => f.Item1.GetBoundingBox(true)).ToList();
            // The cutter at 2000 takes 250 either side out of the first counter, leaving 500 to
            // 1750 and 2250 to 3500; the second counter has no cutter and stays whole; the rail
            // stays whole at 2000 high, against 900 for counters.
            Assert.Equal(new[] { (500.0, 1750.0, 900.0), (2250.0, 3500.0, 900.0), (500.0, 3500.0, 900.0), (4000.0, 5000.0, 2000.0) },
                boxes.Select(b => (b.Min.X, b.Max.X, b.Max.Z)));
            // Every piece lands on the furniture layer, index 1, with display order -1.
            Assert.All(furniture, f => Assert.Equal((1, -1), (f.Item2.LayerIndex, f.Item2.DisplayOrder)));
        }
    }
}
