// Stand-in for the Vintage Story API (not the game): boxes and small vectors.
namespace Vintagestory.API.MathTools
{
    public partial class Cuboidf
    {
        public float X1, Y1, Z1, X2, Y2, Z2;

        public Cuboidf() { }
        public Cuboidf(float x1, float y1, float z1, float x2, float y2, float z2) { X1 = x1; Y1 = y1; Z1 = z1; X2 = x2; Y2 = y2; Z2 = z2; }

        public Cuboidf Clone() => new Cuboidf(X1, Y1, Z1, X2, Y2, Z2);
        public override string ToString() => $"{X1},{Y1},{Z1} - {X2},{Y2},{Z2}";
    }

    /// <summary>A box of whole blocks, both corners inclusive.</summary>
    public partial class Cuboidi
    {
        public int X1, Y1, Z1, X2, Y2, Z2;

        public Cuboidi() { }
        public Cuboidi(int x1, int y1, int z1, int x2, int y2, int z2) { X1 = x1; Y1 = y1; Z1 = z1; X2 = x2; Y2 = y2; Z2 = z2; }

        public bool Contains(BlockPos pos) => pos.X >= X1 && pos.X <= X2 && pos.Y >= Y1 && pos.Y <= Y2 && pos.Z >= Z1 && pos.Z <= Z2;
    }

    public partial class Vec3f
    {
        public float X, Y, Z;

        public Vec3f() { }
        public Vec3f(float x, float y, float z) { X = x; Y = y; Z = z; }

        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    public partial class Vec3d
    {
        public double Length() => Math.Sqrt(X * X + Y * Y + Z * Z);
    }
}
