/*
 * Pairs a room's function label with its boundary, and bundles a plan's meta, outer boundary,
 * interior wall lines and rooms. Plan keeps the lists it is given, and its getters hand back those
 * same lists, not copies.
 */
using System.Collections.Generic;
using Geometry;

namespace Yolo.Entities
{
    public class RoomBase
    {
        public string RoomFunction { get; }
        public PFPolygon Boundary { get; }

        public RoomBase(string roomFunction, PFPolygon boundary)
        {
            RoomFunction = roomFunction;
            Boundary = boundary;
        }
    }

    public class Plan
    {
        private readonly List<PFLine> interiorWalls;
        private readonly List<RoomBase> rooms;

        public PlanLibrary.Meta.Meta Meta { get; }
        public PFPolygon Boundary { get; }

        public Plan(PlanLibrary.Meta.Meta meta, PFPolygon boundary, List<PFLine> interiorWalls, List<RoomBase> rooms)
        {
            Meta = meta;
            Boundary = boundary;
            // Stored by reference, so later changes the caller makes to this list show up through
            // GetAllInteriorWalls.
            this.interiorWalls = interiorWalls;
            this.rooms = rooms;
        }

        public List<PFLine> GetAllInteriorWalls()
        {
            return interiorWalls;
        }

        public List<RoomBase> GetSplittedRooms()
        {
            return rooms;
        }
    }
}
