/*
 * Holds the plan data read from a library in get-only properties that are set once in the
 * constructors. A LibraryFloorplan gathers the entrance, boundary, balconies, walls, hall lines,
 * doors, rooms and a Meta object, and each Room adds its furniture sets to the function and
 * polygon it hands to RoomBase. RoomFunctions lists six known function names. The constructors
 * store the arrays and the list they are given, so a caller still holding them can change their
 * contents.
 */
using System.Collections.Generic;
using Geometry;
using Yolo.Entities;
using Yolo.Furnishing;

namespace Yolo.Library
{
    public class Room : RoomBase
    {
        public List<FurnitureSet> FurnitureSets { get; }

        public Room(string function, PFPolygon polygon, List<FurnitureSet> furnitureSets) : base(function, polygon)
        {
            // The list is kept as passed, not copied, and a null list is accepted without a check.
            FurnitureSets = furnitureSets;
        }
    }

    public class LibraryFloorplan
    {
        public FurniturePoint Entrance { get; }
        public PFPolygon Boundary { get; }
        public PFPolyline[] Balconies { get; }
        public Room[] Rooms { get; }
        public PFPolyline[] ExteriorWalls { get; }
        public PFPolyline[] HallLines { get; }
        public FurniturePoint[] Doors { get; }
        public PlanLibrary.Meta.Meta Meta { get; }

        public LibraryFloorplan(FurniturePoint entrance, PFPolygon boundary, PFPolyline[] balconies, Room[] rooms,
            PFPolyline[] exteriorWalls, PFPolyline[] hallLines, FurniturePoint[] doors, PlanLibrary.Meta.Meta meta)
        {
            Entrance = entrance;
            Boundary = boundary;
            Balconies = balconies;
            Rooms = rooms;
            ExteriorWalls = exteriorWalls;
            HallLines = hallLines;
            Doors = doors;
            Meta = meta;
        }
    }
}

namespace Yolo.Utils
{
    public static class RoomFunctions
    {
        /// <summary>
        /// The field is readonly but the array is not, so any of its six entries can still be
        /// reassigned.
        /// </summary>
        public static readonly string[] Known = { "Circulation", "Living", "Bed", "Bath", "WC", "Storage" };
    }
}
