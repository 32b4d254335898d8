/*
 * Adds nothing to RhinoPlan3D: its constructor passes all four arguments on, so it builds the same
 * geometry.
 */
using Rhino;
using Rhino.Geometry;
using Yolo.Drawing;
using Yolo.DrawingPlan;
using Yolo.Entities;
using Yolo.Furnishing;
using Yolo.Furnishing.Entities.Block;
using Yolo.PlanLibrary;

namespace RhinoUtils
{
    public class RhinoPlan3DGH : RhinoPlan3D
    {
        public RhinoPlan3DGH(Plan plan, Drawing drawing, Conversion c, RhinoDoc doc) : base(plan, drawing, c, doc)
        {
        }
    }
}
