/*
 * Converts an InputUser's Rhino curves and points into integer-geometry lists, all through one
 * Conversion anchored at the boundary's bounding-box minimum corner. The boundary becomes a
 * counter-clockwise polygon, and internal walls and facades become polylines. The entrance point
 * is used only when flagged as set, and entrance curves are split into single lines. The
 * parameterless constructor leaves Boundary, InternalWalls and Conversion null.
 */
using Geometry;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;

namespace RhinoUtils
{
    /// <summary>
    /// Class to make it easier to convert the InputUser to a Geometry object
    /// </summary>
    public class ConvertInput
    {
        public PFPolygon Boundary { get; set; }
        public List<PFPolyline> InternalWalls { get; set; }
        public List<PFPolyline> Facades { get; set; } = new List<PFPolyline>();
        public List<PFPoint> EntrancePoints { get; set; } = new List<PFPoint>();
        public List<PFLine> EntranceLines { get; set; } = new List<PFLine>();
        public Conversion Conversion { get; set; }

        /// <summary>
        /// Empty constructor ConvertInpout to make it serializable.
        /// </summary>
        public ConvertInput()
        {}

        /// <summary>
        /// Convert InputUser to ConvertInput
        /// </summary>
        /// <param name="iU">InputUser</param>
        /// <param name="unitSystem">Unit system of the document</param>
        public ConvertInput(InputUser iU, UnitSystem unitSystem)
        {
            // The Conversion has to exist before anything else is converted, because every later
            // call uses its Vector.
            Conversion = new Conversion(unitSystem, iU.Boundary);
            Boundary = Conversion.CurveToPolygon(iU.Boundary);
            Boundary.MakeCCW();

            // Unlike EntranceCurves, InternalWalls and Facades are iterated without a null check.
            var internalWalls = iU.InternalWalls;
            InternalWalls = new List<PFPolyline>();
            foreach (Curve c in internalWalls)
            {
                InternalWalls.Add(Conversion.CurveToPolyline(c));
            }

            foreach (Curve c in iU.Facades)
            {
                Facades.Add(Conversion.CurveToPolyline(c));
            }
            
            if (iU.EntrancePointSet)
            {
                // This replaces the default empty list with one holding just the entrance point.
                EntrancePoints = new List<PFPoint> { Conversion.RhinoPointToIntPoint(iU.Entrance).ToPFPoint() };
            }
            
            if (iU.EntranceCurves != null)
            {                
                foreach (Curve c in iU.EntranceCurves)
                {
                    // Each entrance curve becomes a polyline that is exploded into separate lines,
                    // and all of them go into one flat list.
                    foreach (var l in Conversion.CurveToPolyline(c).ExplodeToLines())
                    {
                        EntranceLines.Add(l);
                    }
                }
            }
        }
    }
}
