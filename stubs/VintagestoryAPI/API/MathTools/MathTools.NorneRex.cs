// Stand-in for the Vintage Story API (not the game): vector, box and angle helpers that the NorneRex beehives call.
namespace Vintagestory.API.MathTools
{
    public partial class BlockPos
    {
        /// <summary>The position of the block holding the point dx, dy, dz (relative to this position).</summary>
        public BlockPos AddCopy(float dx, float dy, float dz) => new BlockPos(X + (int)Math.Floor(dx), Y + (int)Math.Floor(dy), Z + (int)Math.Floor(dz), dimension);
        public static BlockPos operator +(BlockPos a, BlockPos b) => new BlockPos(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.dimension);
    }

    public partial class Vec3d
    {
        public Vec3d Add(BlockPos pos) => Add(pos.X, pos.Y, pos.Z);
        public static Vec3d operator *(Vec3d v, double f) => new Vec3d(v.X * f, v.Y * f, v.Z * f);
    }

    public partial class Vec4f
    {
        public float R, G, B, A;

        public Vec4f() { }
        public Vec4f(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
    }

    public partial class Cuboidf
    {
        public float Width => X2 - X1;
        public float Height => Y2 - Y1;
        public float Length => Z2 - Z1;
        public Vec3d Center => new Vec3d((X1 + X2) / 2.0, (Y1 + Y2) / 2.0, (Z1 + Z2) / 2.0);

        public bool Contains(double x, double y, double z) => x >= X1 && x <= X2 && y >= Y1 && y <= Y2 && z >= Z1 && z <= Z2;
    }

    public static partial class GameMath
    {
        public static float Sin(float radians) => MathF.Sin(radians);
        public static float Cos(float radians) => MathF.Cos(radians);
    }
}
