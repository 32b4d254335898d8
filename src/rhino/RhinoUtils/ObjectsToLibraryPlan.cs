/*
 * Builds a LibraryFloorplan from Rhino objects, using each object's lowest Z coordinate to decide
 * what it means. Curves at fixed integer heights become the outer boundary, balcony, wall, window,
 * kitchen, hall, laundry or corner-furniture lines. Points carry a furniture type in their height
 * band and a rotation, or a room function when Z is negative. Rooms come from splitting the
 * boundary surface with the wall curves, sorted by ascending area, then typed by ClassifyRooms.
 * ParseMinimal reads only boundary, balcony, wall and hall curves plus points, and leaves rooms
 * unfurnished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Utils;
using Yolo;
using Yolo.Entities;
using Yolo.Furnishing;
using Yolo.Furnishing.Entities;
using Yolo.Library;
using Yolo.Utils;
using Point = Rhino.Geometry.Point;

namespace RhinoUtils
{
    public class ObjectsToLibraryPlan
    {
        /// <summary>
        /// Expects exactly one height -2 boundary curve and one Root point. Without the boundary,
        /// surface stays null and the split fails; without the entrance, ClassifyRooms fails when
        /// it reads entrance.Point. The first tuple item is the result of ValidateFurnishedPlan.
        /// </summary>
        public static Tuple<bool, LibraryFloorplan> Parse(List<RhinoObject> inputObjects, Yolo.PlanLibrary.Meta.Meta meta)
        {
            FurniturePoint entrance = null;
            var allFurniturePoints = new List<FurniturePoint>();
            var doorFurniturePoints = new List<FurniturePoint>();
            PFPolygon outerBoundary = null;
            var windowLines = new List<PFPolyline>();
            var balconyLines = new List<PFPolyline>();
            var exteriorWallLines = new List<PFPolyline>();
            var kitchenLines = new List<PFPolyline>();
            var laundryLines = new List<PFPolyline>();
            var hallLines = new List<PFPolyline>();
            var cornerFurniturePoints = new List<FurnitureCorner>();
            var interiorWallCurves = new List<Curve>();
            var roomFunctionOverriders = new List<int[]>();
            var surface = (Brep)null;

            var conversion = new Conversion(UnitSystem.Meters);

            foreach (var inputObject in inputObjects)
            {
                var isCurve = inputObject.ObjectType == ObjectType.Curve;
                var isPoint = inputObject.ObjectType == ObjectType.Point;
                // Height is the rounded minimum Z in document units, and it selects the object's
                // role.
                var height = inputObject.Geometry.GetBoundingBox(true).Min.Z
                    .ToRoundedInt();
                // Integer division gives the ten-wide band, for example 152 to 150 and 194 to 190.
                var heightRoundedTen = height / 10 * 10;

                if (isPoint)
                {
                    // The array holds X, Y and Z in millimetres. Index 2 therefore keeps the
                    // sub-unit part of Z that height drops, and that part encodes the rotation.
                    var array = PointArray(inputObject);
                    // Points below Z 0 are not furniture; AssignByOverriders reads them as
                    // room-function markers.
                    if (array[2] < 0)
                    {
                        roomFunctionOverriders.Add(array);
                        continue;
                    }

                    var furnitureType = Yolo.Settings.Furniture.furnitureByIndex[heightRoundedTen];
                    // Worked case: Z 152.3 gives array[2] 152300, and 152300 % 10000 is 2300.
                    // Since 2300 is below 4000, the flag is false, and 2300 % 4000 / 1000 gives 2,
                    // so the angle is pi. Values of 4000 or more set the flag and restart the
                    // quarter-turn count.
                    var positiveRotationY = array[2] % 10000 >= 4000;
                    var numerator = array[2] % 10000 % 4000 / 1000;
                    var angle = numerator * System.Math.PI / 2;
                    var furniturePoint = new FurniturePoint(
                        new PFPoint(array[0], array[1]), furnitureType, positiveRotationY, angle
                    );

                    // The Root point is the entrance and is kept out of both furniture lists.
                    if (furnitureType == FurnitureType.Root)
                    {
                        entrance = furniturePoint;
                        continue;
                    }

                    // Doors go to their own list so that ClassifyRooms can count them per room and
                    // the plan can store them apart from furniture.
                    if (Yolo.Settings.Furniture.doors.Contains(furnitureType))
                    {
                        doorFurniturePoints.Add(furniturePoint);
                    }
                    else
                    {
                        allFurniturePoints.Add(furniturePoint);
                    }
                }

                if (isCurve)
                {
                    var curve = (Curve)inputObject.Geometry;

                    if (height == -2)
                    {
                        // The boundary is kept both as a polygon and as a planar Brep; the Brep is
                        // later cut by the wall curves. If no Brep is produced, First throws.
                        outerBoundary = conversion.CurveToPolygon(curve);
                        var planarBreps =
                            Brep.CreatePlanarBreps(curve, 0.001);

                        if (planarBreps.Length != 1)
                        {
                            RhinoApp.WriteLine("Multiple plans?");
                        }

                        surface = planarBreps.First();
                        // This lifts the surface from Z -2 to Z 0, the level of the height-0 wall
                        // curves that split it.
                        surface.Translate(0, 0, 2);
                        continue;
                    }

                    var curvePolyline = conversion.CurveToPolyline(curve);
                    if (height == -1)
                    {
                        balconyLines.Add(curvePolyline);
                        continue;
                    }

                    if (height == 0)
                    {
                        // Height-0 curves serve twice: as exterior wall lines and as the cutters
                        // that divide the surface into rooms.
                        exteriorWallLines.Add(curvePolyline);
                        interiorWallCurves.Add(curve);
                        continue;
                    }

                    if (height == 1)
                    {
                        // Height-1 curves are accepted but not used.
                        continue;
                    }

                    if (height == 2)
                    {
                        windowLines.Add(curvePolyline);
                        continue;
                    }

                    if (height == 3)
                    {
                        kitchenLines.Add(curvePolyline);
                        continue;
                    }

                    if (height == 4)
                    {
                        hallLines.Add(curvePolyline);
                        continue;
                    }

                    if (height == 5)
                    {
                        laundryLines.Add(curvePolyline);
                        continue;
                    }

                    // Corner furniture sits in the 150 or 190 band. A units digit of 4 or more
                    // marks it clipped, for example 194 is clipped and 152 is not. Only the first
                    // segment of the exploded polyline is stored.
                    if (heightRoundedTen == 150 || heightRoundedTen == 190)
                    {
                        var clipped = height % 10 >= 4;
                        var furnitureType = Yolo.Settings.Furniture.furnitureByIndex[heightRoundedTen];
                        var miniLinesV = curvePolyline.ExplodeToLines();
                        var corner = new FurnitureCorner(miniLinesV[0], furnitureType, clipped);
                        cornerFurniturePoints.Add(corner);
                        continue;
                    }

                    RhinoApp.WriteLine(
                        "There are curves in your file which cannot be read, because the height is not within " +
                        "the range for any valid objects.");
                }
            }

            // The returned list is ordered from smallest to largest room area. ClassifyRooms
            // relies on this, because it treats the last entry as the largest room.
            var orderedRoomsPolygons = OrderedRoomsPolygons(surface, interiorWallCurves, conversion);
            // rooms are Circulation by default,
            var roomTypes = new string[orderedRoomsPolygons.Count];
            for (var i = 0; i < roomTypes.Length; i++)
            {
                roomTypes[i] = "Circulation";
            }

            ClassifyRooms(orderedRoomsPolygons, ref roomTypes, allFurniturePoints, cornerFurniturePoints,
                doorFurniturePoints, entrance, roomFunctionOverriders);

            var rooms = new Room[roomTypes.Length];

            var specialLines = new List<FurnitureLine>();
            // Window, kitchen and laundry lines become furniture lines that are handed to rooms.
            // Hall lines are passed straight to the plan instead.
            specialLines.AddRange(windowLines.Select(c => new FurnitureLine(c, FurnitureType.BoundaryFurnitureLine)));
            specialLines.AddRange(kitchenLines.Select(c => new FurnitureLine(c, FurnitureType.KitchenLine)));
            specialLines.AddRange(laundryLines.Select(c => new FurnitureLine(c, FurnitureType.LaundryLine)));

            for (var j = 0; j < roomTypes.Length; j++)
            {
                // Each item goes to every room whose polygon contains its check point.
                var specificFurnitureFurnitureBases = allFurniturePoints
                    .Where(f => orderedRoomsPolygons[j].Contains(f.CheckPoint().ToIntPoint())).ToList();
                var specificCornerFurnitureFurnitureBase = cornerFurniturePoints
                    .Where(p => orderedRoomsPolygons[j].Contains(p.CheckPoint().ToIntPoint())).ToList();
                var specificSpecialFurnitureLines = specialLines
                    .Where(p => orderedRoomsPolygons[j].Contains(p.CheckPoint().ToIntPoint())).ToList();

                var entry = new FurnitureSet(specificFurnitureFurnitureBases, specificSpecialFurnitureLines,
                    specificCornerFurnitureFurnitureBase);
                rooms[j] = new Room(roomTypes[j], orderedRoomsPolygons[j], new List<FurnitureSet> { entry });
            }

            if (kitchenLines.Count == 0)
            {
                RhinoApp.WriteLine("No kitchens in this plan");
            }

            var minimalPlan = new LibraryFloorplan(entrance, outerBoundary, balconyLines.ToArray(), rooms,
                exteriorWallLines.ToArray(), hallLines.ToArray(), doorFurniturePoints.ToArray(), meta
            );

            return Tuple.Create(ValidateFurnishedPlan(minimalPlan), minimalPlan);
        }

        /// <summary>
        /// Always returns true, so the first item of Parse's tuple is always true.
        /// </summary>
        private static bool ValidateFurnishedPlan(LibraryFloorplan libraryFloorplan)
        {
            return true;
        }

        /// <summary>
        /// Metres to whole millimetres, for example 0.15 becomes 150.
        /// </summary>
        private static int DoubleMToIntMM(double d)
        {
            return (d * 1000).ToRoundedInt();
        }

        public static int[] MPointToMmArray(Point3d p)
        {
            return new[] { DoubleMToIntMM(p.X), DoubleMToIntMM(p.Y), DoubleMToIntMM(p.Z) };
        }

        /// <summary>
        /// The order of steps sets precedence. The largest room becomes Living first, and every
        /// later step changes only rooms still marked Circulation. Overriders therefore beat
        /// furniture, and Bed beats Bath, which beats WC. No later step can retype the Living room.
        /// </summary>
        private static void ClassifyRooms(List<PFPolygon> polygons, ref string[] roomTypes,
            List<FurniturePoint> furniturePoints, List<FurnitureCorner> cornerFurniturePoints,
            List<FurniturePoint> doorPoints, FurniturePoint entrance, List<int[]> roomFunctionOverriders)
        {
            roomTypes[roomTypes.Length - 1] = "Living";
            AssignByOverriders(polygons, ref roomTypes, roomFunctionOverriders);
            AssignByFurnitureInclusion(polygons, ref roomTypes, furniturePoints, cornerFurniturePoints,
                new HashSet<FurnitureType>
                    { FurnitureType.BedDouble, FurnitureType.BedLinen, FurnitureType.BedSingle }, "Bed");
            AssignByFurnitureInclusion(polygons, ref roomTypes, furniturePoints, cornerFurniturePoints,
                new HashSet<FurnitureType> { FurnitureType.ShowerCabin, FurnitureType.Bathtub }, "Bath");
            AssignByFurnitureInclusion(polygons, ref roomTypes, furniturePoints, cornerFurniturePoints,
                new HashSet<FurnitureType> { FurnitureType.Toilet }, "WC");


            // The entrance counts as a door, so the touch count includes it.
            var doorsIntPoints = doorPoints.Select(p => p.Point.ToIntPoint()).ToList();
            doorsIntPoints.Add(entrance.Point.ToIntPoint());
            for (var i = 0; i < polygons.Count; i++)
            {
                // A room still marked Circulation that touches exactly one door or the entrance is
                // treated as a dead end and becomes Storage.
                if (doorsIntPoints.Count(d => polygons[i].Touches(d)) == 1
                    && roomTypes[i] == "Circulation")
                {
                    roomTypes[i] = "Storage";
                }
            }
        }

        private static void AssignByOverriders(List<PFPolygon> polygons, ref string[] roomTypes,
            List<int[]> roomFunctionOverriders)
        {
            for (var i = 0; i < polygons.Count; i++)
            {
                // This check runs once per room, before the marker loop. If several markers fall
                // in the same room, the last one in the list wins.
                if (roomTypes[i] != "Circulation")
                {
                    continue;
                }

                foreach (var c in roomFunctionOverriders)
                {
                    if (polygons[i].Contains(new IntPoint(c[0], c[1])))
                    {
                        // The function index is the negated Z in millimetres divided by 1000. For
                        // example, Z -3.0 gives -3000 and then index 3.
                        roomTypes[i] = RoomFunctions.Known[-c[2] / 1000];
                    }
                }
            }
        }


        private static void AssignByFurnitureInclusion(List<PFPolygon> polygons, ref string[] roomTypes,
            List<FurniturePoint> furniturePoints, List<FurnitureCorner> cornerFurniturePoints,
            HashSet<FurnitureType> furnitureTypes, string function)
        {
            // Point furniture and corner furniture are tested together through their shared base
            // type and its check point.
            var furnitures = new List<FurnitureBase>();
            furnitures.AddRange(furniturePoints);
            furnitures.AddRange(cornerFurniturePoints);
            foreach (var f in furnitures)
            {
                if (furnitureTypes.Contains(f.FurnitureType))
                {
                    var point = f.CheckPoint();
                    for (var i = 0; i < polygons.Count; i++)
                    {
                        // The first matching item claims a Circulation room; later matches in the
                        // same room change nothing.
                        if (polygons[i].Contains(point.ToIntPoint()) && roomTypes[i] == "Circulation")
                        {
                            roomTypes[i] = function;
                        }
                    }
                }
            }
        }

        private static Curve BrepBoundary(Brep brep)
        {
            // A split piece with holes joins into several closed curves. The one with the largest
            // enclosed area is returned as the outer outline. Null is returned when no edges join.
            var boundary = Curve.JoinCurves(brep.DuplicateEdgeCurves());
            if (boundary.Length == 0)
            {
                RhinoApp.WriteLine("Surface split gone wrong");
                return null;
            }

            if (boundary.Length == 1)
            {
                return boundary[0];
            }

            var sorted = boundary.OrderBy(c => AreaMassProperties.Compute(c).Area);
            return sorted.Last();
        }

        /// <summary>
        /// Points that touch the outer boundary become the entrance, and every other point becomes
        /// a room-function marker. The boundary curve is required, because the point loop calls
        /// outerBoundary.Touches.
        /// </summary>
        public static LibraryFloorplan ParseMinimal(List<RhinoObject> inputObjects, Yolo.PlanLibrary.Meta.Meta meta)
        {
            FurniturePoint entrance = null;
            PFPolygon outerBoundary = null;
            var hallLines = new List<PFPolyline>();
            var balconyLines = new List<PFPolyline>();
            var exteriorWallLines = new List<PFPolyline>();
            var interiorWallCurves = new List<Curve>();
            var roomFunctionOverriders = new List<int[]>();
            var surface = (Brep)null;

            var conversion = new Conversion(UnitSystem.Meters);

            // Curves are all read first, so the outer boundary exists before any point is tested
            // against it.
            var curvesInputObjects = inputObjects.Where(o => o.ObjectType == ObjectType.Curve);

            foreach (var inputObject in curvesInputObjects)
            {
                var curve = (Curve)inputObject.Geometry;
                var height = inputObject.Geometry.GetBoundingBox(true).Min.Z.ToRoundedInt();
                if (height == -2)
                {
                    outerBoundary = conversion.CurveToPolygon(curve);
                    var planarBreps = Brep.CreatePlanarBreps(curve, 0.001);
                    if (planarBreps.Length != 1)
                    {
                        RhinoApp.WriteLine("Multiple plans?");
                    }

                    surface = planarBreps.First();
                    surface.Translate(0, 0, 2);
                    continue;
                }

                if (height == -1)
                {
                    balconyLines.Add(conversion.CurveToPolyline(curve));
                    continue;
                }

                if (height == 0)
                {
                    exteriorWallLines.Add(conversion.CurveToPolyline(curve));
                    interiorWallCurves.Add(curve);
                    continue;
                }

                if (height == 4)
                {
                    hallLines.Add(conversion.CurveToPolyline(curve));
                    continue;
                }

                // Any curve height other than -2, -1, 0 or 4 is only reported and then ignored.
                RhinoApp.WriteLine("Too high curve");
            }


            foreach (var inputObject in inputObjects)
            {
                var isPoint = inputObject.ObjectType == ObjectType.Point;
                if (!isPoint)
                {
                    continue;
                }
            
                var array = PointArray(inputObject);

                var clipperPoint = new IntPoint(array[0], array[1]);
                if (outerBoundary.Touches(clipperPoint))
                {
                    // The rotation is decoded with the same rule used in Parse: under 4000 after
                    // the modulo gives the flag, and the thousands count gives quarter turns.
                    entrance = new FurniturePoint(new PFPoint(array[0], array[1]), FurnitureType.Root, array[2] % 10000 >= 4000, (array[2] % 10000 % 4000 / 1000) * System.Math.PI / 2);
                }
                else
                {
                    roomFunctionOverriders.Add(array);
                }
            }

        
            // Both room builders run, and the one that finds more rooms is used. A tie goes to the
            // Brep split result.
            var clipperOrderedRoomsPolygons = OrderedRoomsPolygonsClipper(outerBoundary, interiorWallCurves, conversion);
            var rotationOrderedRoomsPolygons = OrderedRoomsPolygons(surface, interiorWallCurves, conversion);
        
            var orderedRoomsPolygons = clipperOrderedRoomsPolygons.Count > rotationOrderedRoomsPolygons.Count
                ? clipperOrderedRoomsPolygons
                : rotationOrderedRoomsPolygons;

            // Sorting the areas ascending puts the smallest room first. An empty room list would
            // make First throw.
            if (Common.AlmostEqualsZero(orderedRoomsPolygons.Select(r => r.Area()).ToList().OrderBy(a => a).First()))
            {
                Console.WriteLine("Area of room equals zero");
            }

            // Entries stay null for rooms that no marker falls inside.
            String[] roomTypes = new string[orderedRoomsPolygons.Count()];
            AssignByOverridersMinimal(orderedRoomsPolygons, ref roomTypes, roomFunctionOverriders);

            var rooms = new Room[roomTypes.Length];

            for (var j = 0; j < roomTypes.Length; j++)
            {
                // Rooms get no furniture sets, and the plan gets an empty door array.
                rooms[j] = new Room(roomTypes[j], orderedRoomsPolygons[j], new List<FurnitureSet>());
            }
            
            var minimalPlan = new LibraryFloorplan(entrance, outerBoundary, balconyLines.ToArray(), rooms,
                exteriorWallLines.ToArray(), hallLines.ToArray(), new FurniturePoint[0], meta
            );
            return minimalPlan;
        }

        /// <summary>
        /// The object must be a point, because the cast fails for any other geometry.
        /// </summary>
        private static int[] PointArray(RhinoObject inputObject)
        {
            return MPointToMmArray(((Point)inputObject.Geometry).Location);
        }

        private static List<PFPolygon> OrderedRoomsPolygonsClipper(PFPolygon boundary, List<Curve> interiorWallCurves,
            Conversion conversion)
        {
            // Walls and the boundary are broken into straight segments, then split where they
            // cross. A half-edge structure then extracts the enclosed faces as room polygons.
            var lines = interiorWallCurves.SelectMany(iw => conversion.CurveToPolyline(iw).ExplodeToLines()).ToList();

            lines.AddRange(boundary.ExplodeToLines());
            var planCircles = Geo.SplitLinesWithEachOther(lines);
            var halfEdgeStructure = new HalfEdge(planCircles);
            var internalPolygons = halfEdgeStructure.ConstructInternalPolygons().OrderBy(r => r.Area()).ToList();
            return internalPolygons;
        }

        private static List<PFPolygon> OrderedRoomsPolygons(Brep surface, List<Curve> interiorWallCurves,
            Conversion conversion)
        {
            // Null pieces from the split are dropped before outlines are taken.
            var polygons = surface
                .Split(interiorWallCurves, 0.0001)
                .Where(brep => brep != null)
                .ToList()
                .Select(BrepBoundary)
                .Select(curve => conversion.CurveToPolygon(curve))
                .ToList();
            
            // Every polygon is made counter-clockwise and simplified before the area sort, so
            // areas and vertex order are consistent.
            polygons.ForEach(r => r.MakeCCW());
            polygons.ForEach(r => r.Simplify());
            return polygons.OrderBy(r => r.Area()).ToList();
        }

        /// <summary>
        /// Unlike AssignByOverriders, this checks no Circulation state and uses Z divided by 1000
        /// without negation. For example, Z 2.0 gives 2000 and index 2. The last containing marker
        /// wins.
        /// </summary>
        private static void AssignByOverridersMinimal(List<PFPolygon> polygons, ref string[] roomTypes,
            List<int[]> roomFunctionOverriders)
        {
            for (int i = 0; i < polygons.Count; i++)
            {
                foreach (var c in roomFunctionOverriders)
                {
                    if (polygons[i].Contains(new IntPoint(c[0], c[1])))
                    {
                        roomTypes[i] = RoomFunctions.Known[c[2]/1000];
                    }
                }
            }
        }
        
    }
}
