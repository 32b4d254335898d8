/*
 * Names a furniture block by a string plus two flags, places an instance of it with a Transform,
 * and keeps one static list of custom furniture definitions. BlockIdentifier compares by value
 * over all three fields and hashes the same fields, so equal identifiers act as one key in a set
 * or dictionary.
 */
using Geometry;

namespace Yolo.Furnishing.Entities.Block
{
    public class BlockIdentifier
    {
        public string Name { get; }
        public bool Custom { get; }
        public bool TwoDimensional { get; }

        public BlockIdentifier(string name, bool custom, bool twoDimensional)
        {
            Name = name;
            Custom = custom;
            TwoDimensional = twoDimensional;
        }

        public override bool Equals(object obj)
        {
            // The same name with a different Custom or TwoDimensional flag counts as a different
            // block.
            return obj is BlockIdentifier other && Name == other.Name && Custom == other.Custom && TwoDimensional == other.TwoDimensional;
        }

        public override int GetHashCode()
        {
            // Hashes exactly the fields Equals compares, so identifiers that are equal always hash
            // equal.
            return System.HashCode.Combine(Name, Custom, TwoDimensional);
        }
    }

    public class BlockInstance
    {
        public BlockIdentifier Identifier { get; }
        public Transform Transform { get; }

        public BlockInstance(BlockIdentifier identifier, Transform transform)
        {
            Identifier = identifier;
            Transform = transform;
        }
    }
}

namespace Yolo.Drawing
{
    using System.Collections.Generic;
    using Yolo.Furnishing.Entities.Block;

    public class ExternalFurnitureDefinition
    {
        public BlockIdentifier BlockIdentifier { get; }

        public ExternalFurnitureDefinition(BlockIdentifier blockIdentifier)
        {
            BlockIdentifier = blockIdentifier;
        }
    }

    /// <summary>
    /// The definitions of the user's custom furniture library, filled by its loader.
    /// </summary>
    public static class ExternalFurnitureLibrary
    {
        /// <summary>
        /// Static and shared by every caller; nothing here clears or copies it.
        /// </summary>
        public static List<ExternalFurnitureDefinition> Definitions { get; } = new List<ExternalFurnitureDefinition>();
    }
}
