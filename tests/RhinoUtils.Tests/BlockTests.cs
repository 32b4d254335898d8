/*
 * Checks how furniture blocks are added to a headless Rhino document and read back from it. Each
 * test makes its own headless document, so definition indices start from zero, and
 * NextDefinitionIndex then counts what earlier calls added. Two tests change shared static state,
 * the custom library path and ExternalFurnitureLibrary.Definitions, and restore it in a finally
 * block so that later tests see the defaults.
 */
using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;
using Yolo.Drawing;
using Yolo.Furnishing;
using Yolo.Furnishing.Entities.Block;
using Yolo.Settings;

namespace RhinoUtils.Tests
{
    public class BlockTests
    {
        /// <summary>
        /// Adds a throwaway, uniquely named empty definition and returns its index. In a fresh
        /// document that index equals the number of definitions added before it. The probe is
        /// itself a definition, so call it last on a document.
        /// </summary>
        private static int NextDefinitionIndex(RhinoDoc doc)
        {
            return doc.InstanceDefinitions.Add("probe" + Guid.NewGuid(), "", Point3d.Origin, new GeometryBase[0]);
        }

        [Fact]
        public void BlockDefinitionsAreAddedOncePerFurnitureType()
        {
            var doc = RhinoDoc.CreateHeadless(null);
            Block.AddBlockDefinitions(doc, "2D", UnitSystem.Meters);
            // The second call with the same arguments must add nothing, or the count assertion at
            // the end fails on duplicates.
            Block.AddBlockDefinitions(doc, "2D", UnitSystem.Meters);

            var types = Enum.GetValues<FurnitureType>();
            // UNDEFINED and the types listed as line based get no block, so only the remaining
            // types are expected as PF_<type>_2D definitions.
            var blockTypes = types.Where(t => t != FurnitureType.UNDEFINED && !Yolo.Settings.Furniture.lineBasedFurnitureTypes.Contains(t)).ToList();
            Assert.All(blockTypes, t => Assert.NotNull(doc.InstanceDefinitions.Find("PF_" + t + "_2D")));
            Assert.All(types.Except(blockTypes), t => Assert.Null(doc.InstanceDefinitions.Find("PF_" + t + "_2D")));
            // Asking for 2D adds no 3D variant.
            Assert.Null(doc.InstanceDefinitions.Find("PF_Door_3D"));
            Assert.Equal(blockTypes.Count, NextDefinitionIndex(doc));
        }

        [Fact]
        public void ACustomLibraryAddsTheBlocksOfItsFolder()
        {
            // Builds a throwaway library with two empty .3dm files under Blocks/Rhino/3D. Their
            // definitions are expected under the file names without extension.
            var library = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(library, "Blocks", "Rhino", "3D"));
            File.WriteAllText(Path.Combine(library, "Blocks", "Rhino", "3D", "Sofa.3dm"), "");
            File.WriteAllText(Path.Combine(library, "Blocks", "Rhino", "3D", "Lamp.3dm"), "");
            var settings = CustomSettingsPresenter.CustomSettings;
            try
            {
                // Only the folder of this JSON path is used here; the JSON file itself is never
                // written.
                settings.FilePathCustomLibrary = Path.Combine(library, "library.json");
                var doc = RhinoDoc.CreateHeadless(null);
                Block.AddBlockDefinitions(doc, "3D", UnitSystem.Millimeters);
                Assert.NotNull(doc.InstanceDefinitions.Find("Sofa"));
                Assert.NotNull(doc.InstanceDefinitions.Find("Lamp"));
                // The probe index counts every definition added to this document, the two library
                // blocks included.
                Assert.Equal(14, NextDefinitionIndex(doc));

                // a block file that is gone is skipped
                Block.AddBlockDefinitionByImport(doc, Path.Combine(library, "Gone.3dm"), "Gone", UnitSystem.Millimeters);
                Assert.Null(doc.InstanceDefinitions.Find("Gone"));

                // the library has no 2D folder
                var doc2D = RhinoDoc.CreateHeadless(null);
                // The library has no 2D folder, so this document gets two definitions fewer than
                // the 3D one above, which also received Sofa and Lamp.
                Block.AddBlockDefinitions(doc2D, "2D", UnitSystem.Millimeters);
                Assert.Equal(12, NextDefinitionIndex(doc2D));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests go back to the built-in blocks
                // and the temporary folder is removed.
                settings.FilePathCustomLibrary = null;
                Directory.Delete(library, true);
            }
        }

        [Fact]
        public void BlockNamesGiveTheirFurnitureType()
        {
            // The type name sits between the PF_ prefix and the _2D suffix. An unknown name, a
            // name without that pattern and null all give UNDEFINED.
            Assert.Equal(FurnitureType.BedDouble, Block.FurnitureNameToType("PF_BedDouble_2D"));
            Assert.Equal(FurnitureType.UNDEFINED, Block.FurnitureNameToType("PF_Nothing_2D"));
            Assert.Equal(FurnitureType.UNDEFINED, Block.FurnitureNameToType("Chair"));
            Assert.Equal(FurnitureType.UNDEFINED, Block.FurnitureNameToType(null));
        }

        [Fact]
        public void DefinitionIndexIsFoundForTypesAndExternalIdentifiers()
        {
            var doc = RhinoDoc.CreateHeadless(null);
            var bedIndex = doc.InstanceDefinitions.Add("PF_BedSingle_2D", "", Point3d.Origin, new GeometryBase[0]);
            var chairIndex = doc.InstanceDefinitions.Add("Chair", "", Point3d.Origin, new GeometryBase[0]);
            var chair = new BlockIdentifier("Chair", true, true);
            var table = new BlockIdentifier("Table", true, false);

            Assert.Equal(bedIndex, Block.FindBlockDefinitionIndex(doc, FurnitureType.BedSingle, null, "2D", out var present));
            Assert.True(present);
            Assert.Equal(-1, Block.FindBlockDefinitionIndex(doc, FurnitureType.Toilet, null, "2D", out present));
            Assert.False(present);
            // A Chair definition already exists in the document, but it is not found until its
            // identifier is registered in ExternalFurnitureLibrary.
            Assert.Equal(-1, Block.FindBlockDefinitionIndex(doc, FurnitureType.UNDEFINED, chair, "2D", out present));

            ExternalFurnitureLibrary.Definitions.Add(new ExternalFurnitureDefinition(chair));
            ExternalFurnitureLibrary.Definitions.Add(new ExternalFurnitureDefinition(table));
            try
            {
                // A new BlockIdentifier with the same values finds the registered Chair, so the
                // match does not depend on passing the same object.
                Assert.Equal(chairIndex, Block.FindBlockDefinitionIndex(doc, FurnitureType.UNDEFINED, new BlockIdentifier("Chair", true, true), "2D", out present));
                Assert.True(present);
                // The same identifier gives -1 when asked for in 3D.
                Assert.Equal(-1, Block.FindBlockDefinitionIndex(doc, FurnitureType.UNDEFINED, chair, "3D", out present));
                // Table is registered but has no definition in the document, so it is reported as
                // absent.
                Assert.Equal(-1, Block.FindBlockDefinitionIndex(doc, FurnitureType.UNDEFINED, table, "2D", out present));
                Assert.False(present);
            }
            finally
            {
                // Definitions is static; clearing it keeps these registrations out of other tests.
                ExternalFurnitureLibrary.Definitions.Clear();
            }
        }

        [Fact]
        public void BlockInstanceReadsBackItsPlacement()
        {
            var doc = RhinoDoc.CreateHeadless(null);
            var bed = doc.InstanceDefinitions.Add("PF_BedDouble_2D", "", Point3d.Origin, new GeometryBase[] { new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 2, 0)) });
            var sofa = doc.InstanceDefinitions.Add("Sofa", "", Point3d.Origin, new GeometryBase[] { new BoundingBox(new Point3d(0, 0, 0), new Point3d(2, 1, 0.8)).ToBrep() });
            var mirror = Transform.Mirror(new Plane(Point3d.Origin, Vector3d.XAxis));
            // Transforms apply right to left: mirror in the plane through the origin with normal X
            // (x becomes -x), rotate a quarter turn counter-clockwise, then move by (1, 2).
            var placement = Transform.Translation(new Vector3d(1, 2, 0)) * Transform.Rotation(Math.PI / 2, Point3d.Origin) * mirror;
            var bedObject = doc.Objects.FindId(doc.Objects.AddInstanceObject(bed, placement));
            var sofaObject = doc.Objects.FindId(doc.Objects.AddInstanceObject(sofa, Transform.Translation(new Vector3d(3, 0, 0))));

            var conversion = new Conversion(UnitSystem.Meters);
            var instance = conversion.RhinoBlockInstanceToBlockInstance(bedObject);
            Assert.Equal(("BedDouble", true), (instance.Identifier.Name, instance.Identifier.TwoDimensional));
            Assert.Equal(Math.PI / 2, instance.Transform.Rotation, 9);
            Assert.True(instance.Transform.Mirrored);
            // Translation comes back in integer millimetres, so 1 m and 2 m become 1000 and 2000.
            Assert.Equal((1000L, 2000L), (instance.Transform.Translation.X, instance.Transform.Translation.Y));
            Assert.Equal(FurnitureType.BedDouble, ((InstanceObject)bedObject).GetFurnitureType());
            // Compared within 1e-9 rather than exactly, because rotating by pi/2 leaves
            // floating-point residue.
            Assert.True((((InstanceObject)bedObject).Normal() - new Vector3d(-1, 0, 0)).Length < 1e-9);

            var sofaInstance = conversion.RhinoBlockInstanceToBlockInstance(sofaObject);
            // A definition name without the PF_ pattern is kept as the identifier name as it is.
            Assert.Equal(("Sofa", false, false), (sofaInstance.Identifier.Name, sofaInstance.Identifier.TwoDimensional, sofaInstance.Transform.Mirrored));
            Assert.Equal(0, sofaInstance.Transform.Rotation, 9);
        }
    }
}
