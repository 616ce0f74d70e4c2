/*
 * Tests whether integer block positions lie in a sphere by comparing squared distance with a
 * squared radius, so no square root is needed. Points exactly on the radius count as inside: an
 * offset of (2,0,0) with radiusSq 4 passes.
 */
using Vintagestory.API.MathTools;

#nullable disable
namespace RoamingBees.Utilities;

public static class Overlaps
{
	public static bool IsWithinSphericalRadius(BlockPos center, StructVec3i pos, int radiusSq)
	{
		int dx = pos.X - center.X;
		int dy = pos.Y - center.Y;
		int dz = pos.Z - center.Z;
		return (dx * dx + dy * dy + dz * dz) <= radiusSq;
	}

	public static bool IsWithinSphericalRadius(StructVec3i center, StructVec3i pos, int radiusSq)
	{
		int dx = pos.X - center.X;
		int dy = pos.Y - center.Y;
		int dz = pos.Z - center.Z;
		return (dx * dx + dy * dy + dz * dz) <= radiusSq;
	}
}
