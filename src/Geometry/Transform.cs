using ClipperLib;

namespace Geometry
{
    /// <summary>
    /// Placement of a block instance: whether it is mirrored, its rotation (radians,
    /// counter-clockwise) and its translation (millimetres).
    /// </summary>
    public class Transform
    {
        public bool Mirrored { get; }
        public double Rotation { get; }
        public IntPoint Translation { get; }

        public Transform(bool mirrored, double rotation, IntPoint translation)
        {
            Mirrored = mirrored;
            Rotation = rotation;
            Translation = translation;
        }
    }
}
