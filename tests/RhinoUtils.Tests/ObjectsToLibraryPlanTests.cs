/*
 * Checks how ObjectsToLibraryPlan.Parse and ParseMinimal turn loose objects of a headless Rhino
 * document into a LibraryFloorplan. Draw lays out one fixed 10 x 8 plan in metres and adds the
 * points it is given. DrawFurnished adds entrance, door, function and furniture points, plus two
 * furniture curves. No object gets a layer or a name, so the objects differ only in shape,
 * position and z value. Each test asserts which rooms, functions and furniture the parser derives
 * from them. Plan coordinates come back as integers in thousandths of the drawn unit, so At and
 * the expected values scale metres by 1000 and areas by 1e6.
 */
using System;
using System.Linq;
using ClipperLib;
using Rhino;
using Rhino.Geometry;
using Xunit;
using Yolo.Furnishing;
using Yolo.Library;
using Yolo.Utils;

namespace RhinoUtils.Tests
{
    public class ObjectsToLibraryPlanTests
    {
        // 10 x 8 m; x=6 splits it, y=3 on the left, y=2/4/6 on the right: rooms 30 m² (top left), 18 (bottom left), four of 8 (right)
        private static RhinoDoc Draw(params (double X, double Y, double Z)[] points)
        {
            var doc = RhinoDoc.CreateHeadless(null);
            // Closed outline at z = -2; the wall curves after it end on this outline or on the x =
            // 6 wall, all at z = 0.
            Curve(doc, -2, 0, 0, 10, 0, 10, 8, 0, 8, 0, 0);
            Curve(doc, 0, 6, 0, 6, 8);
            Curve(doc, 0, 0, 3, 6, 3);
            foreach (var y in new[] { 2.0, 4.0, 6.0 })
            {
                doc.Objects.AddCurve(new LineCurve(new Point3d(6, y, 0), new Point3d(10, y, 0)));
            }
            // Two short lines, one at z = -1 outside the top edge and one at z = 4 inside the
            // bottom right room; the tests expect one balcony and one hall line from this plan.
            Curve(doc, -1, 2, 8, 2, 9);
            Curve(doc, 4, 7, 0.5, 7, 1.5);
            foreach (var p in points)
            {
                doc.Objects.AddPoint(new Point3d(p.X, p.Y, p.Z));
            }
            return doc;
        }

        private static RhinoDoc DrawFurnished()
        {
            // (3, 8) on the top edge becomes the entrance and (6, 7) on the x = 6 wall the door;
            // the others lie in rooms: beds at (2, 1) and (4, 2), bathtub at (8, 1), toilet at (8,
            // 3), and a function point at (8, 5).
            var doc = Draw((3, 8, 10), (2, 1, 40), (4, 2, 35), (8, 1, 80), (8, 3, 60), (8, 5, -3), (6, 7, 20));
            // The z = 3 line in the living room is expected as a kitchen line, and the z = 150
            // polyline with its corner at (1, 0.5) in the bedroom as a kitchen corner.
            Curve(doc, 3, 1, 6, 3, 6);
            Curve(doc, 150, 1, 2.5, 1, 0.5, 2, 0.5);
            return doc;
        }

        private static void Curve(RhinoDoc doc, double z, params double[] xy)
        {
            // Pairs up the flat list, e.g. Curve(doc, 0, 6, 0, 6, 8) gives (6, 0, 0) and (6, 8,
            // 0); an odd trailing value is dropped by the integer halving.
            var points = Enumerable.Range(0, xy.Length / 2).Select(i => new Point3d(xy[2 * i], xy[2 * i + 1], z));
            doc.Objects.AddCurve(new PolylineCurve(points));
        }

        private static Room At(LibraryFloorplan plan, double x, double y)
        {
            // Scales metres to the plan's thousandths and takes the one room that contains the
            // point; Single throws if none or several do, so callers pick points well inside a
            // room and away from walls.
            return plan.Rooms.Single(r => r.Boundary.Contains(new IntPoint((long)(x * 1000), (long)(y * 1000))));
        }

        [Fact]
        public void Parse_ReadsADrawnPlan()
        {
            var (valid, plan) = ObjectsToLibraryPlan.Parse(DrawFurnished().Objects.ToList(), new Yolo.PlanLibrary.Meta.Meta());

            Assert.True(valid);
            Assert.Equal(6, plan.Rooms.Length);
            // Areas are in square thousandths, so 80 m² is 80e6; the six rooms must tile the
            // outline with nothing left over, to one decimal.
            Assert.Equal(80e6, plan.Rooms.Sum(r => r.Boundary.Area()), 1);
            Assert.Equal(80e6, plan.Boundary.Area(), 1);
            // Comparing tuples checks type and both coordinates in one assertion.
            Assert.Equal((FurnitureType.Root, 3000L, 8000L), (plan.Entrance.FurnitureType, plan.Entrance.Point.X, plan.Entrance.Point.Y));
            Assert.Equal((6000L, 7000L), (plan.Doors.Single().Point.X, plan.Doors.Single().Point.Y));
            Assert.Equal((5, 1, 1), (plan.ExteriorWalls.Length, plan.Balconies.Length, plan.HallLines.Length));
        }

        [Fact]
        public void Parse_ClassifiesRooms()
        {
            var plan = ObjectsToLibraryPlan.Parse(DrawFurnished().Objects.ToList(), new Yolo.PlanLibrary.Meta.Meta()).Item2;

            var living = At(plan, 3, 5);
            Assert.Equal("Living", living.RoomFunction);
            Assert.Equal(30e6, living.Boundary.Area(), 1);
            Assert.Equal("Bed", At(plan, 3, 1).RoomFunction);
            Assert.Equal("Bath", At(plan, 8, 1).RoomFunction);
            Assert.Equal("WC", At(plan, 8, 3).RoomFunction);
            // The function at (8, 5) is pinned to the fourth entry of RoomFunctions.Known rather
            // than to a literal name.
            Assert.Equal(RoomFunctions.Known[3], At(plan, 8, 5).RoomFunction);
            Assert.Equal("Storage", At(plan, 8, 7).RoomFunction);
        }

        [Fact]
        public void Parse_PutsFurnitureIntoTheRoomItStandsIn()
        {
            var plan = ObjectsToLibraryPlan.Parse(DrawFurnished().Objects.ToList(), new Yolo.PlanLibrary.Meta.Meta()).Item2;

            var living = At(plan, 3, 5).FurnitureSets.Single();
            Assert.Empty(living.Points);
            Assert.Equal(FurnitureType.KitchenLine, living.Lines.Single().FurnitureType);
            Assert.Empty(living.Corners);
            var bed = At(plan, 3, 1).FurnitureSets.Single();
            Assert.Equal(new[] { FurnitureType.BedSingle, FurnitureType.BedDouble }, bed.Points.Select(p => p.FurnitureType).OrderBy(t => t));
            Assert.Equal(FurnitureType.KitchenCorner, bed.Corners.Single().FurnitureType);
            Assert.Empty(bed.Lines);
            Assert.Equal(FurnitureType.Bathtub, At(plan, 8, 1).FurnitureSets.Single().Points.Single().FurnitureType);
            Assert.Equal(FurnitureType.Toilet, At(plan, 8, 3).FurnitureSets.Single().Points.Single().FurnitureType);
            // A room with no furniture still gets exactly one furniture set, whose point list is
            // empty.
            Assert.Empty(At(plan, 8, 7).FurnitureSets.Single().Points);

            var single = bed.Points.Single(p => p.FurnitureType == FurnitureType.BedSingle);
            Assert.Equal((4000L, 2000L), (single.Point.X, single.Point.Y));
            // The single bed keeps its drawn position; the quarter-turn angle and
            // PositiveRotationY are the parser's result for it.
            Assert.Equal(Math.PI / 2, single.Angle, 9);
            Assert.True(single.PositiveRotationY);
        }

        [Fact]
        public void ParseMinimal_FindsRoomsEntranceAndFunctionPoints()
        {
            // Only three points here: (3, 0) on the bottom edge for the entrance, and (2, 5) and
            // (8, 1) inside rooms for functions.
            var plan = ObjectsToLibraryPlan.ParseMinimal(Draw((3, 0, 1), (2, 5, 2), (8, 1, 3)).Objects.ToList(), new Yolo.PlanLibrary.Meta.Meta());

            // Sorted so the check does not depend on the order the parser returns the rooms.
            Assert.Equal(new[] { 8e6, 8e6, 8e6, 8e6, 18e6, 30e6 }, plan.Rooms.Select(r => r.Boundary.Area()).OrderBy(a => a));
            Assert.Equal((FurnitureType.Root, 3000L, 0L), (plan.Entrance.FurnitureType, plan.Entrance.Point.X, plan.Entrance.Point.Y));
            Assert.Equal(Math.PI / 2, plan.Entrance.Angle, 9);
            Assert.Equal(RoomFunctions.Known[2], At(plan, 3, 5).RoomFunction);
            Assert.Equal(RoomFunctions.Known[3], At(plan, 8, 1).RoomFunction);
            // Rooms with no function point keep a null function.
            Assert.All(new[] { At(plan, 3, 1), At(plan, 8, 3), At(plan, 8, 5), At(plan, 8, 7) }, r => Assert.Null(r.RoomFunction));
            Assert.Equal((5, 1, 1), (plan.ExteriorWalls.Length, plan.Balconies.Length, plan.HallLines.Length));

            // without walls the surface split finds no room: the one room comes from the half-edge faces
            var doc = RhinoDoc.CreateHeadless(null);
            Curve(doc, -2, 0, 0, 10, 0, 10, 8, 0, 8, 0, 0);
            doc.Objects.AddPoint(new Point3d(5, 4, 1));
            // Single also asserts that exactly one room comes back.
            var single = ObjectsToLibraryPlan.ParseMinimal(doc.Objects.ToList(), new Yolo.PlanLibrary.Meta.Meta()).Rooms.Single();
            Assert.Equal((RoomFunctions.Known[1], 80e6), (single.RoomFunction, single.Boundary.Area()));
        }
    }
}
