using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using PluginUtils.ErrorLogging;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Yolo.Entities;
using Yolo.Settings;

namespace RhinoUtils
{
    public class RhinoPlanMeta
    {
        public RhinoRoom[] Rooms;

        #region initialization
        #region constructor
        public RhinoPlanMeta(Plan plan, Conversion c)
        {
            Score = plan.Meta.FitScore;
            ComputeRoomStats(plan, c);
        }
        #endregion
        #endregion

        public double Score { get; set; }

        private void ComputeRoomStats(Plan plan, Conversion conversion)
        {
            // generate all walls to subtract them from the rooms
            var wallAreas = new List<PFPolygon>();
            wallAreas.AddRange(((PFMultiPoint)plan.Boundary).ExplodeToLines().Select(line => line.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior)));
            wallAreas.AddRange(plan.GetAllInteriorWalls().Select(line => line.Thicken(CustomSettingsPresenter.CustomSettings.SelectedWallWidthInterior)));
            // inflate points by half widths to create sharp corners
            wallAreas.AddRange(plan.GetAllInteriorWalls().SelectMany(line => ((PFMultiPoint)line).Points.CreateSquares(CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior())));
            var simplifiedWallAreas = wallAreas.Union();
            var rooms = plan.GetSplittedRooms().ToArray();
            Rooms = new RhinoRoom[rooms.Length];

            // subtract walls from the room area 
            for (int roomIndex = 0; roomIndex < rooms.Length; roomIndex++)
            {
                var room = rooms[roomIndex];
                var roomBoundary = room.Boundary;
                var roomAreaWithoutWalls = roomBoundary.ClipDifference(simplifiedWallAreas);
                if (roomAreaWithoutWalls.Any())
                {
                    // get the largest room area without overlapping walls for determining the centroid (e.g. for assigning annotations is robust for little slivers of walls overlapping the area and creating partial polygons)
                    var biggestAreaWithoutAnyWalls = roomAreaWithoutWalls.OrderByDescending(r => r.Area()).First();

                    IntPoint centroid = biggestAreaWithoutAnyWalls.WeightedCentroid();
                    Point3d  point3d  = conversion.IntPointToRhinoPoint(centroid);
                    double   area     = Math.Round((biggestAreaWithoutAnyWalls).Area() / 1000000, 3);

                    // creating hatches for interior room and exterior room for annotation purposes (room is open area)
                    Curve interiorRoomCurve = conversion.PFPolygonToCurve(biggestAreaWithoutAnyWalls);
                    Curve exteriorRoomCurve = conversion.PFPolygonToCurve(roomBoundary);

                    Rooms[roomIndex] = new RhinoRoom(point3d, area, exteriorRoomCurve, interiorRoomCurve, room.RoomFunction);
                }
            }
        }
    }

    public class RhinoRoom
    {
        public Point3d Centroid { get; set; }

        public double Area { get; set; }

        public Curve Curve { get; set; }

        public Curve InteriorCurve { get; set; }

        public string Function { get; set; }

        public RhinoRoom(Point3d centroid, double area, Curve curve, Curve interiorCurve, string function)
        {
            Centroid      = centroid;
            Area          = area;
            Curve         = curve;
            InteriorCurve = interiorCurve;
            Function      = function;
        }
    }
}
