/*
 * Holds shared constants: layer names with a PF_ prefix, a mapping from layer name to one of two
 * draw-order values, a set of Rhino unit systems, and a table of scale factors per unit system.
 * The layer constants also serve as case labels in DrawOrder, so renaming one changes both the
 * layer name and the order it gets. Both collections are mutable statics shared by every caller.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Yolo.Settings;

namespace RhinoUtils
{
    public static class Settings
    {
        /// <summary>
        /// Key for a stored setting; being const, its value is copied into any calling assembly at
        /// build time, so changing it means rebuilding those assemblies.
        /// </summary>
        public const string settingNameStartTrialDate = "startTrialDate";
        
        // default layers
        public const string layerFurniture = "PF_Furniture";
        public const string layerDoors = "PF_Doors";
        public const string layerWalls = "PF_Walls";
        public const string layerGlass = "PF_Glass";
        public const string layerWindowFrames = "PF_WindowFrames";
        public const string layerHatches = "PF_Hatches";
        public const string layerAnnotations = "PF_Annotations";

        // drawing orders
        private const int drawingOrderBackground = -1;
        /// <summary>
        /// DrawOrder returns only this value or the background value.
        /// </summary>
        private const int drawingOrderForeground = 0;

        /// <summary>
        /// Matches the layer name exactly and case-sensitively; a null or unrecognised name falls
        /// through to the default branch.
        /// </summary>
        public static int DrawOrder(string layer)
        {
            switch (layer)
            {
                case layerFurniture:
                    return drawingOrderBackground;
                case layerHatches:
                    return drawingOrderBackground;
                case layerDoors:
                    return drawingOrderForeground;
                case layerGlass:
                    return drawingOrderForeground;
                case layerWalls:
                    return drawingOrderForeground;
                case layerAnnotations:
                    return drawingOrderForeground;
                // PF_WindowFrames has no case and lands here as background, as does any other
                // string, such as "pf_walls" in lower case.
                default:
                    return drawingOrderBackground;
            }
        }

        /// <summary>
        /// Public static and not readonly, so any code can reassign or edit this shared set, and
        /// the edit is seen everywhere.
        /// </summary>
        public static HashSet<UnitSystem> unitSystemTypesToAvoid = new HashSet<UnitSystem>
        {
            UnitSystem.None,
            UnitSystem.CustomUnits,
            UnitSystem.AstronomicalUnits,
            UnitSystem.LightYears,
            UnitSystem.Parsecs,
            UnitSystem.Gigameters,
            UnitSystem.Unset
        };

        // scale factors taken from the command EditDocumentProperties
        public static Dictionary<UnitSystem, double> rhinoScaleFactors = new Dictionary<UnitSystem, double>
        {
            {UnitSystem.Microns, 0.001},
            {UnitSystem.Millimeters, 1.0},
            {UnitSystem.Centimeters, 10.0},
            {UnitSystem.Meters, 1000.0},
            {UnitSystem.Kilometers, 1000000.0},
            {UnitSystem.Microinches, 0.0000254},
            {UnitSystem.Mils, 0.0254},
            {UnitSystem.Inches, 25.4},
            {UnitSystem.Feet, 304.8},
            {UnitSystem.Miles, 1609344.0},     // nobody has a plan for a miles scale ;)
            {UnitSystem.Angstroms, 1e-6},
            {UnitSystem.Nanometers, 1e-5},
            {UnitSystem.Decimeters, 100},
            {UnitSystem.Dekameters, 10000},
            {UnitSystem.Hectometers, 100000},
            {UnitSystem.Megameters, 1000000000},
            {UnitSystem.Yards, 914.4},
            {UnitSystem.PrinterPoints, 0.3514598035 },
            {UnitSystem.PrinterPicas, 4.23333333333 },
            {UnitSystem.NauticalMiles, 1852000.0 }
        };
    }
}
