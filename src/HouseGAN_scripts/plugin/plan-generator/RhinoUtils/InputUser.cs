/*
 * Holds one user's plan input, such as the boundary curve, facades, internal walls, the entrance
 * and the furnishing option, and checks whether the boundary can be used. ValidateBoundary runs
 * its checks in a fixed order and returns at the first failure with a message, or with true and a
 * null message when all pass. Its area and size limits depend on UnitSystem through
 * Settings.rhinoScaleFactors.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace RhinoUtils
{
    public class InputUser
    {
        public Curve Boundary { get; set; } = null;
        public HashSet<Guid> ExplodedFacadeGuidsSet { get; } = new HashSet<Guid>();
        private Point3d entrance;

        /// <summary>
        /// The setter also raises EntrancePointSet, so assigning any value, the origin included,
        /// counts as set; the first constructor sets it and the second leaves it false.
        /// </summary>
        public Point3d Entrance
        {
            get => entrance;
            set { entrance = value; EntrancePointSet = true; }
        }
        public bool EntrancePointSet { get; set; }
        public List<Curve> EntranceCurves { get; set; }
        public bool Furnish { get; set; } = false;
        public UnitSystem UnitSystem { get; set; }
        public List<Curve> InternalWalls { get; set; } = new List<Curve>();
        public List<Curve> Facades { get; set; } = new List<Curve>();

        /// <summary>
        /// Stores the given list references as they are, leaving Furnish false and UnitSystem at
        /// its default value.
        /// </summary>
        public InputUser(Curve boundary, List<Curve> facade, List<Curve> internalWalls, Point3d entrance)
        {
            Boundary = boundary;
            Facades = facade;
            InternalWalls = internalWalls;
            Entrance = entrance;
        }

        public InputUser(bool furnish, UnitSystem unitSystem)
        {
            Furnish = furnish;
            UnitSystem = unitSystem;
        }

        public Tuple<bool,string> ValidateBoundary(bool axisAlignedRequirement, bool sizeRequirement)
        {
            // Null is tested first because every later check calls into Boundary.
            if (Boundary == null)
                return Tuple.Create(false, "Boundary is null");
            if (Boundary.IsShort(RhinoMath.ZeroTolerance))
                return Tuple.Create(false, "Boundary is too short");
            if(!Boundary.IsValid)
                return Tuple.Create(false, "Boundary curve is not valid.");
            if( !Boundary.OnXYPlane())
                return Tuple.Create(false, "Boundary should be on the XY plane.");
            // Axis alignment is enforced only when the caller asks for it.
            if( axisAlignedRequirement && !Boundary.IsAxisAligned())
                return Tuple.Create(false, "The boundary should be axis aligned.");
            var areaCurve = AreaMassProperties.Compute(Boundary);
            if (areaCurve == null)
            {
                PluginUtils.ErrorLogging.Logger.LogError($"Areamassproperties is null in inputuser validateboundary", "PlanFinder", 0);
                return Tuple.Create(false, "Couldn't compute area of boundary. Try a different boundary");
            }
            // The area is scaled by the squared unit factor: a 5 by 4 rectangle with factor 1000
            // gives 20 * 1e6 = 2e7, which passes the lower limit of 1e7 and stays under 3e8.
            var realWorldArea = areaCurve.Area * Math.Pow(Settings.rhinoScaleFactors[UnitSystem],2);
            if (realWorldArea < 1e+7)
                return Tuple.Create(false, "Area boundary should be larger than 10 square meters");
            if (realWorldArea > 3e+8)
                return Tuple.Create(false, "Area boundary should be smaller than 250 square meters");
            // Only furnished plans require the boundary to be a polyline.
            if (Furnish && !Boundary.IsPolyline())
                return Tuple.Create(false, "Boundary cannot have curved segments.");
            if (Boundary.IsSelfIntersecting())
                return Tuple.Create(false, "Boundary cannot be self-intersecting.");
            if ( sizeRequirement)
            {
                // Bounding-box width and height are scaled by the unit factor and each must stay
                // within 19000: a width of 20 with factor 1000 gives 20000 and fails.
                var dims = Boundary.GetBoundingBox(false).Dimensions();
                if ( dims[0] * Settings.rhinoScaleFactors[UnitSystem] > 19000)
                    return Tuple.Create(false, "For Generate, the boundary cannot be wider or taller than 19.000 millimeters.");
                if (dims[1] * Settings.rhinoScaleFactors[UnitSystem] > 19000)
                    return Tuple.Create(false, "For Generate, the boundary cannot be wider or taller than 19.000 millimeters.");
            }
            return Tuple.Create(true, (string)null);
        }
    }
}
