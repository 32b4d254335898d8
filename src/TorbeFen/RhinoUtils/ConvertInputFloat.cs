/*
 * A floating-point counterpart of ConvertInput. It uses the same boundary-anchored Conversion but
 * produces Polygon2D, Polyline2D, Point2D and Line2D values, and it has no internal walls.
 * Coordinates are scaled and offset without integer rounding.
 */
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Geometry.Float;
using System.Collections.Generic;
using Geometry;

namespace RhinoUtils
{
    /// <summary>
    /// Class to make it easier to convert the InputUser to a Geometry object
    /// </summary>
    public class ConvertInputFloat
    {
        public Polygon2D Boundary { get; set; }
        public List<Polyline2D> Facades { get; set; } = new List<Polyline2D>();
        public List<Point2D> EntrancePoints { get; set; } = new List<Point2D>();
        public List<Line2D> EntranceLines { get; set; } = new List<Line2D>();
        public Conversion Conversion { get; set; }

        public ConvertInputFloat()
        { }

        /// <summary>
        /// Convert InputUser to ConvertInput
        /// </summary>
        /// <param name="iU">InputUser</param>
        /// <param name="unitSystem">Unit system of the document</param>
        public ConvertInputFloat(InputUser iU, UnitSystem unitSystem)
        {
            Conversion = new Conversion(unitSystem, iU.Boundary);
            Boundary = Conversion.CurveToPolygon2D(iU.Boundary);
            // CurveToPolygon2D does not fix orientation, so the counter-clockwise order is applied
            // here.
            Boundary.MakeCCW();

            foreach (Curve c in iU.Facades)
            {
                Facades.Add(Conversion.CurveToPolyline2D(c));
            }

            if (iU.EntrancePointSet)
            {
                // This replaces the default list only when the entrance point is flagged as set.
                EntrancePoints = new List<Point2D> { Conversion.RhinoPointToPoint2D(iU.Entrance) };
            }
            
            if (iU.EntranceCurves != null)
            {
                // Every entrance curve is exploded into lines and flattened into a new list that
                // replaces the default one.
                EntranceLines = iU.EntranceCurves.SelectMany((curve) => Conversion.CurveToPolyline2D(curve).ExplodeToLines()).ToList();
            }
        }
    }
}
