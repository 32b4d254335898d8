/*
 * Holds a drawn plan's geometry sorted by role. Walls, walls above doors, glass and window frames
 * are polygons, closet contents are lines, and doors are polylines. Furniture is stored either as
 * a typed outline or as a placed block. Every list starts empty per instance and is settable, so a
 * caller can fill a list in place or replace it whole.
 */
using System.Collections.Generic;
using Geometry;
using Yolo.Furnishing;
using Yolo.Furnishing.Entities.Block;

namespace Yolo.DrawingPlan
{
    public class Drawing
    {
        public List<PFPolygon> InteriorWalls { get; set; } = new List<PFPolygon>();
        public List<PFPolygon> InteriorWallsAboveDoors { get; set; } = new List<PFPolygon>();
        public List<PFPolygon> ExteriorWalls { get; set; } = new List<PFPolygon>();
        public List<PFPolygon> ExteriorWallsAboveDoors { get; set; } = new List<PFPolygon>();
        public List<PFPolygon> Glass { get; set; } = new List<PFPolygon>();
        public List<PFPolygon> WindowFrames { get; set; } = new List<PFPolygon>();
        public List<PFLine> ClosetsContents { get; set; } = new List<PFLine>();
        public List<PFPolyline> Doors { get; set; } = new List<PFPolyline>();
        public List<FurniturePolygon> FurniturePolygons { get; set; } = new List<FurniturePolygon>();
        /// <summary>
        /// Each entry keeps a base point, rotation, mirror flag and block identifier, along with
        /// its own polylines, rather than one outline.
        /// </summary>
        public List<FurnitureObject> FurniturePoints { get; set; } = new List<FurnitureObject>();
    }

    public class FurniturePolygon
    {
        public FurnitureType Name { get; }
        public PFPolygon Polygon { get; }

        public FurniturePolygon(FurnitureType name, PFPolygon polygon)
        {
            Name = name;
            Polygon = polygon;
        }
    }

    public class FurnitureObject
    {
        public FurnitureType Name { get; set; }
        public PFPoint BasePoint { get; set; }
        public double Rotation { get; set; }
        public bool Mirror { get; set; }
        public BlockIdentifier Identifier { get; set; }
        /// <summary>
        /// Starts as a fresh empty list for each object.
        /// </summary>
        public List<PFPolyline> Polylines { get; set; } = new List<PFPolyline>();
    }
}
