/*
 * Types furniture by an enum and models it as three shapes on one base: an oriented point, a
 * polyline, and a corner line with a clipped flag, which FurnitureSet gathers into three lists.
 * Each shape supplies a check point. A point returns itself, while a polyline or corner line
 * returns the point halfway along its path length, which MidPoint finds by walking its segments.
 */
using System.Collections.Generic;
using System.Linq;
using Geometry;

namespace Yolo.Furnishing
{
    /// <summary>
    /// UNDEFINED comes first, so default(FurnitureType) is UNDEFINED.
    /// </summary>
    public enum FurnitureType
    {
        UNDEFINED,
        Root,
        Door,
        BedSingle,
        BedDouble,
        BedLinen,
        Toilet,
        ShowerCabin,
        Bathtub,
        KitchenCutterRectangle,
        KitchenCutterCircle,
        HangingRail,
        DynamicFurniture,
        ImportedBlocks,
        BoundaryFurnitureLine,
        KitchenLine,
        LaundryLine,
        KitchenCorner,
        ClosetCorner
    }

    public abstract class FurnitureBase
    {
        public FurnitureType FurnitureType { get; }

        protected FurnitureBase(FurnitureType furnitureType)
        {
            FurnitureType = furnitureType;
        }

        /// <summary>
        /// The point that decides which room the furniture stands in.
        /// </summary>
        public abstract PFPoint CheckPoint();

        /// <summary>
        /// Subtracts segment lengths from half the total until the remainder fits within a segment.
        /// For example, for (0,0)-(4,0)-(4,6) the total is 10 and half is 5. The first segment (4)
        /// leaves 1, and 1/6 of the way along the second segment gives (4,1). ExplodeToLines is
        /// virtual, so a polygon argument would include its closing edge.
        /// </summary>
        protected static PFPoint MidPoint(PFMultiPoint multiPoint)
        {
            var lines = multiPoint.ExplodeToLines();
            var half = lines.Sum(Length) / 2;
            foreach (var line in lines)
            {
                var length = Length(line);
                // The length > 0 test skips zero-length segments, so f never divides by zero.
                if (half <= length && length > 0)
                {
                    var a = line.Points[0];
                    var b = line.Points[1];
                    var f = half / length;
                    return new PFPoint((long)System.Math.Round(a.X + (b.X - a.X) * f), (long)System.Math.Round(a.Y + (b.Y - a.Y) * f));
                }
                half -= length;
            }
            // Reached when no segment holds the halfway point, as with a single point or only
            // zero-length segments; an empty point list makes Last throw.
            return multiPoint.Points.Last().ToPFPoint();
        }

        private static double Length(PFLine line)
        {
            var a = line.Points[0];
            var b = line.Points[1];
            // Casting to double before multiplying keeps large coordinate differences from
            // overflowing long.
            return System.Math.Sqrt((double)(b.X - a.X) * (b.X - a.X) + (double)(b.Y - a.Y) * (b.Y - a.Y));
        }
    }

    public class FurniturePoint : FurnitureBase
    {
        public PFPoint Point { get; }
        public bool PositiveRotationY { get; }
        public double Angle { get; }

        public FurniturePoint(PFPoint point, FurnitureType furnitureType, bool positiveRotationY, double angle) : base(furnitureType)
        {
            Point = point;
            PositiveRotationY = positiveRotationY;
            Angle = angle;
        }

        public override PFPoint CheckPoint()
        {
            return Point;
        }
    }

    public class FurnitureLine : FurnitureBase
    {
        public PFPolyline Polyline { get; }

        public FurnitureLine(PFPolyline polyline, FurnitureType furnitureType) : base(furnitureType)
        {
            Polyline = polyline;
        }

        public override PFPoint CheckPoint()
        {
            return MidPoint(Polyline);
        }
    }

    public class FurnitureCorner : FurnitureBase
    {
        public PFLine Line { get; }
        public bool Clipped { get; }

        public FurnitureCorner(PFLine line, FurnitureType furnitureType, bool clipped) : base(furnitureType)
        {
            Line = line;
            Clipped = clipped;
        }

        public override PFPoint CheckPoint()
        {
            // For a corner, this is the midpoint of its one line; for example, (0,0)-(10,0) gives
            // (5,0).
            return MidPoint(Line);
        }
    }

    public class FurnitureSet
    {
        public List<FurniturePoint> Points { get; }
        public List<FurnitureLine> Lines { get; }
        public List<FurnitureCorner> Corners { get; }

        /// <summary>
        /// The three lists are kept as given, not copied.
        /// </summary>
        public FurnitureSet(List<FurniturePoint> points, List<FurnitureLine> lines, List<FurnitureCorner> corners)
        {
            Points = points;
            Lines = lines;
            Corners = corners;
        }
    }
}
