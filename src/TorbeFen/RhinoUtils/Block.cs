/*
 * Imports furniture and custom-library block definitions from .3dm files into a Rhino document,
 * and maps between instance definition names and FurnitureType values. Names follow the pattern
 * "PF_<FurnitureType>_<dimensions>": BlockName builds them and FurnitureNameToType parses them
 * back. AddBlockDefinitions is the entry point. It adds the built-in furniture blocks first and
 * the external library blocks second, and each stage skips any name the document already holds.
 * Imported geometry is scaled from millimeters into the document's unit system before it becomes a
 * definition.
 */
namespace RhinoUtils
{
    using Rhino;
    using Rhino.Geometry;
    using Rhino.DocObjects;
    using Rhino.FileIO;
    using System.Linq;
    using System.Collections.Generic;
    using System.IO;
    using Yolo.Furnishing;
    using Yolo.Furnishing.Entities.Block;
    using PluginUtils;
    using Yolo.Settings;
    using Yolo.Drawing;

    public static class Block
    {
        /// <summary>
        /// Add all FurnitureTypes on the form "PF_FurnitureType_Dimensions"
        /// Use Units = Millimeters, channge to user's UnitSystem when
        /// importing
        /// </summary>
        public static void AddBlockDefinitions(RhinoDoc doc, string dimensions, UnitSystem unitSystem)
        {
            // Built-in blocks are added before external ones, and external files are skipped when
            // their name already exists, so a built-in block wins over an external file with the
            // same name.
            var assetsPath = Utilities.GetAssetsPath();
            AddTorbeFenBlockDefinitions(doc, dimensions, unitSystem, assetsPath);
            AddExternalBlockDefinitions(doc, dimensions, unitSystem);
        }

        private static void AddExternalBlockDefinitions(RhinoDoc doc, string dimensions, UnitSystem unitSystem)
        {
            // The blocks folder sits next to the custom library file, under
            // Blocks/Rhino/<dimensions>. When no library path is set or that folder is missing,
            // nothing is added.
            var customLibraryPath = Yolo.Settings.CustomSettingsPresenter.CustomSettings.FilePathCustomLibrary;
            if (customLibraryPath == null) return;

            var folderLocation = Path.Combine(Path.GetDirectoryName(customLibraryPath), "Blocks", "Rhino", dimensions);
            if (!Directory.Exists(folderLocation)) return;

            var filePaths = Directory.GetFiles(folderLocation);
            foreach (var filePath in filePaths)
            {
                // The file name without its extension becomes the definition name. Every file in
                // the folder is tried, whatever its extension.
                var name = Path.GetFileNameWithoutExtension(filePath);
                if (doc.InstanceDefinitions.Find(name) == null)
                {
                    AddBlockDefinitionByImport(doc, filePath, name, unitSystem);
                }
            }
        }

        private static void AddTorbeFenBlockDefinitions(RhinoDoc doc, string dimensions, UnitSystem unitSystem, string assetsPath)
        {
            foreach (FurnitureType furnitureType in System.Enum.GetValues(typeof(FurnitureType)))
            {
                // Line-based furniture types and UNDEFINED have no block file, so they are
                // skipped. Every other enum value is expected at Assets/Blocks/<name>.3dm.
                if (Yolo.Settings.Furniture.lineBasedFurnitureTypes.Contains(furnitureType)) continue;
                if (furnitureType == FurnitureType.UNDEFINED) continue;

                var name = BlockName(furnitureType, null, dimensions);
                if (doc.InstanceDefinitions.Find(name) != null) continue;

                var path = Path.Combine(assetsPath, "Blocks", name + ".3dm");
                AddBlockDefinitionByImport(doc, path, name, unitSystem);
            }
        }

        /// <summary>
        /// Gives "PF_&lt;type&gt;_&lt;dimensions&gt;" for a known type; for example, type X with
        /// dimensions "2D" gives "PF_X_2D". For UNDEFINED it uses the identifier's name, so
        /// identifier must not be null in that case.
        /// </summary>
        public static string BlockName(FurnitureType furnitureType, BlockIdentifier identifier, string dimensions)
        {
            if (furnitureType != FurnitureType.UNDEFINED)
                return "PF_" + furnitureType.ToString() + "_" + dimensions;

            return identifier.Name;
        }

        /// <summary>
        /// Get the normal of the instance object.
        /// </summary>
        /// <param name="instanceObject">The instance object.</param>
        public static Vector3d Normal(this InstanceObject instanceObject)
        {
            // Takes the local Y axis through the instance transform. The result is not unitized,
            // so any scaling in the transform changes its length.
            var normal = new Vector3d(0, 1, 0);
            var transformMatrix = instanceObject.InstanceXform;
            normal.Transform(transformMatrix);
            return normal;
        }

        public static FurnitureType GetFurnitureType(this InstanceObject instanceObject)
        {
            return FurnitureNameToType(instanceObject.InstanceDefinition.Name);
        }

        public static FurnitureType FurnitureNameToType(string name)
        {
            if (name == null) return FurnitureType.UNDEFINED;
            // The check uses Contains rather than a prefix test, so "PF_" may appear anywhere in
            // the name.
            if (!name.Contains("PF_")) return FurnitureType.UNDEFINED;

            // Needs exactly three parts. "PF_X_3D" gives ["PF","X","3D"] and parses "X", but a
            // name with an extra underscore in the type or the dimensions returns UNDEFINED.
            var split = name.Split('_');
            // Assume [PF, Type, Dimensions]
            if (split.Length == 3
                && System.Enum.TryParse<FurnitureType>(split[1], out var type))
            {
                return type;
            }
            return FurnitureType.UNDEFINED;
        }

        /// <summary>
        /// Adds a BlockDefinition by Importing a 3dm
        /// </summary>

        public static void AddBlockDefinitionByImport(RhinoDoc doc, string blockPath, string blockName, UnitSystem unitSystem)
        {
            // The caller must check for an existing name first, because this method adds the
            // definition without looking. If the file read returns null, nothing is added.
            var blockContent = new List<GeometryBase>();
            var f3DM = File3dm.Read(blockPath);
            if (f3DM == null) return;

            // Use Units = Millimeters, channge to user's UnitSystem when
            // importing
            var blockScaleFactor = 1000 / Settings.rhinoScaleFactors[unitSystem];

            foreach (File3dmObject block in f3DM.Objects)
            {
                var dupl = block.Geometry.Duplicate();
                dupl.Transform(Transform.Scale(new Point3d(0, 0, 0), blockScaleFactor));
                blockContent.Add(dupl);
            }
            // The block name is used both as the name and as the description. The base point is
            // the origin, which matches the center of the scaling.
            doc.InstanceDefinitions.Add(blockName, blockName, Point3d.Origin, blockContent);
        }

        /// <summary>
        /// Check if instance definition present, and if yes return the index
        /// </summary>
        public static int FindBlockDefinitionIndex(RhinoDoc doc, FurnitureType furnitureType, BlockIdentifier identifier, string dimensions, out bool present)
        {
            // External blocks (UNDEFINED type) only count as present when the identifier belongs
            // to the external library and its TwoDimensional flag agrees with a "2D" or "3D"
            // request. Any other dimensions string skips the flag check.
            if (furnitureType == FurnitureType.UNDEFINED)
            {
                var definitionsMatchIdentifier = Yolo.Drawing.ExternalFurnitureLibrary.Definitions
                    .Any(id => identifier.Equals(id.BlockIdentifier));
                if (!definitionsMatchIdentifier)
                {
                    present = false;
                    return -1;
                }
                if (dimensions == "2D" && !identifier.TwoDimensional)
                {
                    present = false;
                    return -1;
                }
                if (dimensions == "3D" && identifier.TwoDimensional)
                {
                    present = false;
                    return -1;
                }
            }

            var blockName = BlockName(furnitureType, identifier, dimensions);
            var instanceDefinition = doc.InstanceDefinitions.Find(blockName);
            // present mirrors the lookup; on a miss the index is -1.
            present = instanceDefinition != null;
            if (present)
                return instanceDefinition.Index;
            return -1;
        }
    }
}
