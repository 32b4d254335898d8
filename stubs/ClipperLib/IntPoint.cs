// Replacement for Clipper 6's ClipperLib.IntPoint: Clipper 6 is not served here.
namespace ClipperLib
{
    public struct IntPoint : System.IEquatable<IntPoint>
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public bool Equals(IntPoint other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is IntPoint other && Equals(other);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(X, Y);
        }

        public static bool operator ==(IntPoint a, IntPoint b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(IntPoint a, IntPoint b)
        {
            return !a.Equals(b);
        }
    }
}
