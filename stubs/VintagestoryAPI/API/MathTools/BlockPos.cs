// Stand-in for the Vintage Story API (not the game): block positions, vectors and facings.
namespace Vintagestory.API.MathTools
{
    public partial class BlockPos : IEquatable<BlockPos>
    {
        public int X, Y, Z;
        public int dimension;

        public BlockPos() { }
        public BlockPos(int x, int y, int z) { X = x; Y = y; Z = z; }
        public BlockPos(int x, int y, int z, int dim) { X = x; Y = y; Z = z; dimension = dim; }

        public BlockPos Copy() => new BlockPos(X, Y, Z, dimension);
        public BlockPos AddCopy(int dx, int dy, int dz) => new BlockPos(X + dx, Y + dy, Z + dz, dimension);
        public BlockPos AddCopy(BlockFacing facing, int length = 1) => AddCopy(facing.Normali.X * length, facing.Normali.Y * length, facing.Normali.Z * length);
        public BlockPos Add(int dx, int dy, int dz) { X += dx; Y += dy; Z += dz; return this; }
        public BlockPos Add(BlockFacing facing, int length = 1) => Add(facing.Normali.X * length, facing.Normali.Y * length, facing.Normali.Z * length);
        public BlockPos Set(int x, int y, int z) { X = x; Y = y; Z = z; return this; }
        public BlockPos Set(BlockPos pos) { X = pos.X; Y = pos.Y; Z = pos.Z; return this; }
        public BlockPos EastCopy(int length = 1) => AddCopy(length, 0, 0);
        public BlockPos WestCopy(int length = 1) => AddCopy(-length, 0, 0);
        public BlockPos NorthCopy(int length = 1) => AddCopy(0, 0, -length);
        public BlockPos SouthCopy(int length = 1) => AddCopy(0, 0, length);
        public BlockPos UpCopy(int length = 1) => AddCopy(0, length, 0);
        public BlockPos DownCopy(int length = 1) => AddCopy(0, -length, 0);
        public Vec3d ToVec3d() => new Vec3d(X, Y, Z);
        public Vec3d ToVec3d(Vec3d into) => into.Set(X, Y, Z);
        public float DistanceTo(BlockPos pos) => (float)Math.Sqrt(DistanceSqTo(pos.X, pos.Y, pos.Z));
        public double DistanceSqTo(double x, double y, double z) => (X - x) * (X - x) + (Y - y) * (Y - y) + (Z - z) * (Z - z);

        public bool Equals(BlockPos other) => other != null && X == other.X && Y == other.Y && Z == other.Z && dimension == other.dimension;
        public override bool Equals(object obj) => obj is BlockPos other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, dimension);
        public override string ToString() => $"{X}, {Y}, {Z}";
        public static bool operator ==(BlockPos a, BlockPos b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(BlockPos a, BlockPos b) => !(a == b);
    }

    public partial class Vec3d
    {
        public double X, Y, Z;

        public Vec3d() { }
        public Vec3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public Vec3d Set(double x, double y, double z) { X = x; Y = y; Z = z; return this; }
        public Vec3d Add(double x, double y, double z) { X += x; Y += y; Z += z; return this; }
        public Vec3d Add(Vec3d v) => Add(v.X, v.Y, v.Z);
        public Vec3d AddCopy(double x, double y, double z) => new Vec3d(X + x, Y + y, Z + z);
        public Vec3d Clone() => new Vec3d(X, Y, Z);
        public BlockPos AsBlockPos => new BlockPos((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z));
        public double DistanceTo(Vec3d v) => Math.Sqrt((X - v.X) * (X - v.X) + (Y - v.Y) * (Y - v.Y) + (Z - v.Z) * (Z - v.Z));
        public override string ToString() => $"{X}, {Y}, {Z}";
    }

    public partial class Vec3i
    {
        public int X, Y, Z;

        public Vec3i() { }
        public Vec3i(int x, int y, int z) { X = x; Y = y; Z = z; }
    }

    public partial class BlockFacing
    {
        public static readonly BlockFacing NORTH = new BlockFacing("north", 0, new Vec3i(0, 0, -1));
        public static readonly BlockFacing EAST = new BlockFacing("east", 1, new Vec3i(1, 0, 0));
        public static readonly BlockFacing SOUTH = new BlockFacing("south", 2, new Vec3i(0, 0, 1));
        public static readonly BlockFacing WEST = new BlockFacing("west", 3, new Vec3i(-1, 0, 0));
        public static readonly BlockFacing UP = new BlockFacing("up", 4, new Vec3i(0, 1, 0));
        public static readonly BlockFacing DOWN = new BlockFacing("down", 5, new Vec3i(0, -1, 0));
        public static readonly BlockFacing[] ALLFACES = { NORTH, EAST, SOUTH, WEST, UP, DOWN };

        public string Code { get; }
        public int Index { get; }
        public Vec3i Normali { get; }

        private BlockFacing(string code, int index, Vec3i normal)
        {
            Code = code; Index = index; Normali = normal;
        }

        /// <summary>The horizontal facing that a yaw (radians, 0 = looking south... counter-clockwise) points to.</summary>
        public static BlockFacing HorizontalFromAngle(float radians)
        {
            int quarter = (int)Math.Round(radians / (Math.PI / 2));
            int index = ((quarter % 4) + 4) % 4;
            return new[] { EAST, NORTH, WEST, SOUTH }[index];
        }

        public override string ToString() => Code;
    }
}
