/*
 * Plans a bee's flight from the hive entrance through a random series of plants and back, with all
 * positions relative to the hive block. GeneratePath copies the candidate plants into shared
 * static buffers. It then asks PickTargetAndGeneratePathPoints for each next plant, starting every
 * leg where the previous one ended. Chosen plants go into used_plants so they are not visited
 * twice. A leg is kept only when HasLineOfSight finds the straight line clear of liquids and
 * collidable blocks, or when TryFindWaypoint finds a detour. The buffers are reset at the start of
 * every call, and the result is copied out with ToArray.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace NorneRex.Particles;

public static class BeePathGeneration
{
    const int max_plants_low = 2;
    const int max_plants_high = 14;

    static Random random = new();
    /// <summary>
    /// Working buffers shared by every call; temp_list also feeds the fallback in GetReturnPath,
    /// which replays it backwards.
    /// </summary>
    static List<BeePlannedPathPoint> temp_list = new();
    static List<Vector3> temp_plants = new();
    static HashSet<Vector3> used_plants = new();
    /// <summary>
    /// Detour offsets, tried in this order: one block sideways, then 1.5 blocks up or down, then
    /// three blocks in each direction, so the nearest clear detour wins.
    /// </summary>
    static readonly Vector3[] offsets = new Vector3[]
    {
        new(1, 0, 0), new(-1, 0, 0), new(0, 0, 1), new(0, 0, -1),
        new(0, 1.5f, 0), new(0, -1.5f, 0),
        new(3, 0, 0), new(-3, 0, 0), new(0, 0, 3), new(0, 0, -3), new(0, 3, 0), new(0, -3, 0)
    };

    public static BeePlannedPathPoint[] GeneratePath(IBlockAccessor blockAccessor, BlockPos hiveWorldPos, Vector3 beehiveEntrancePosition, Vector3 frontDirection, IEnumerable<Vector3> plantPositions)
    {
        temp_list.Clear();
        temp_plants.Clear();
        used_plants.Clear();
        foreach (var pos in plantPositions)
        {
            temp_plants.Add(pos);
        }
        // Random.Next excludes its upper bound, so this gives 2 to 14 attempts. An attempt that
        // finds no reachable plant adds nothing, so fewer plants may actually be visited.
        int num_plants = random.Next(max_plants_low, max_plants_high + 1);
        for (int i = 0; i < num_plants; i++)
        {
            // The first leg starts just in front of the entrance; later legs start at the last
            // point already planned, whether a waypoint or a plant target.
            var current = temp_list.Count > 0 ? temp_list[^1].Position : GetFrontOfEntrance(beehiveEntrancePosition, frontDirection);
            foreach (var point in PickTargetAndGeneratePathPoints(blockAccessor, hiveWorldPos, current))
            {
                temp_list.Add(point);
            }
        }
        // No plant was reachable on any attempt, so no flight is produced.
        if (temp_list.Count == 0)
        {
            return Array.Empty<BeePlannedPathPoint>();
        }
        // The return leg starts at the last planned point and always ends in front of the
        // entrance.
        foreach (var point in GetReturnPath(blockAccessor, hiveWorldPos, temp_list[^1].Position, beehiveEntrancePosition, frontDirection))
        {
            temp_list.Add(new BeePlannedPathPoint(point, IsIntermediate: true, IsSlowdown: false));
        }
        // Flags the spot in front of the entrance and the entrance itself for slowing down;
        // temp_list is non-empty here, so the index-from-end access is valid.
        temp_list[^1] = temp_list[^1] with { IsSlowdown = true };
        temp_list.Add(new BeePlannedPathPoint(beehiveEntrancePosition, IsIntermediate: false, IsSlowdown: true));
        return temp_list.ToArray();
    }

    /// <summary>
    /// Moves a block-centre position onto the plant's drawn shape. X and Z take the selection box
    /// centre from the block's lower corner, and Y sits half the plant height above the block
    /// floor. Example: centre (3.5, 10.5, -1.5), offset (0.3, 0.7) and height 0.6 give (3.3, 10.3,
    /// -1.3).
    /// </summary>
    static Vector3 AdjustCenter(Vector3 blockCenter, Vector2 plantOffset, Vector3 plantSize)
    {
        var plant_block_origin = new Vector3((int)Math.Floor(blockCenter.X), (int)Math.Floor(blockCenter.Y), (int)Math.Floor(blockCenter.Z));
        return new Vector3(plant_block_origin.X + plantOffset.X, plant_block_origin.Y + (plantSize.Y * 0.5f), plant_block_origin.Z + plantOffset.Y);
    }

    /// <summary>
    /// Reads the block at a hive-relative position. It returns nulls unless the block is a
    /// BlockPlant with a nonzero RandomDrawOffset and at least one selection box. The offset is the
    /// first box's X/Z centre. The size is that box's width and length, with a height of
    /// drawnHeight/32 scaled by the sitHeight attribute when present.
    /// </summary>
    static (Vector2? offset, Vector3? size) GetPlantOffsetAndSize(IBlockAccessor blockAccessor, Vector3 blockCenter, BlockPos hiveWorldPos)
    {
        var block_pos = new BlockPos((int)Math.Floor(blockCenter.X), (int)Math.Floor(blockCenter.Y), (int)Math.Floor(blockCenter.Z));
        var world_pos = block_pos + hiveWorldPos;
        var block = blockAccessor.GetBlock(world_pos);
        if (block is not BlockPlant plant)
        {
            return (null, null);
        }
        if (plant.RandomDrawOffset == 0)
        {
            return (null, null);
        }
        var plant_selection_boxes = plant.GetSelectionBoxes(blockAccessor, world_pos);
        if (plant_selection_boxes.Length == 0)
        {
            return (null, null);
        }
        var first_selection_box = plant_selection_boxes.First();
        float height = plant.drawnHeight / 32f;
        var sitHeightAttribute = block.GetAttributes(blockAccessor, world_pos)["sitHeight"];
        if (sitHeightAttribute is not null)
        {
            float sitHeight = sitHeightAttribute.AsFloat(1);
            height *= sitHeight;
        }
        return (new Vector2((float)first_selection_box.Center.X, (float)first_selection_box.Center.Z), new Vector3(first_selection_box.Width, height, first_selection_box.Length));
    }

    /// <summary>
    /// Yields the points for one plant visit, or nothing. The first try picks any unused plant. If
    /// that plant has no clear line or detour, the second try picks only among unused plants within
    /// 5 blocks of lastPosition. The failed plant is not marked used and can be picked again.
    /// </summary>
    static IEnumerable<BeePlannedPathPoint> PickTargetAndGeneratePathPoints(IBlockAccessor blockAccessor, BlockPos hiveWorldPos, Vector3 lastPosition)
    {
        for (int tries = 0; tries < 2; tries++)
        {
            bool nearbyOnly = tries == 1;
            if (!TryPickPlantPosition(lastPosition, nearbyOnly, out var blockCenter))
            {
                break;
            }
            // used_plants is keyed by the unadjusted position, because TryPickPlantPosition
            // compares against the original temp_plants entries.
            var plantCenter = blockCenter;
            var (plantOffset, plantSize) = GetPlantOffsetAndSize(blockAccessor, blockCenter, hiveWorldPos);
            if (plantSize is not null && plantOffset is not null)
            {
                blockCenter = AdjustCenter(blockCenter, plantOffset.Value, plantSize.Value);
            }
            // biasUpwards puts the first target on top of the plant; plants without size data are
            // treated as a full 1×1×1 block.
            if (TryPickPlantTarget(blockAccessor, hiveWorldPos, lastPosition, blockCenter, plantSize ?? new Vector3(1, 1, 1), out var target, out var waypoint, biasUpwards: true))
            {
                used_plants.Add(plantCenter);
                if (waypoint is not null)
                {
                    yield return new BeePlannedPathPoint(waypoint.Value, IsIntermediate: true, IsSlowdown: false);
                }
                // Only the first target is reached by a checked line or waypoint; the extra random
                // targets inside the same plant are not tested.
                foreach (var point in GetPlantTargets(blockCenter, plantSize ?? new Vector3(1, 1, 1), target))
                {
                    yield return new BeePlannedPathPoint(point, IsIntermediate: false, IsSlowdown: false);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Picks uniformly among eligible plants in one pass by reservoir sampling: the n-th eligible
    /// plant replaces the choice with probability 1/n. So the first is always taken, since Next(1)
    /// is 0, and each of three ends up chosen with probability 1/3. Returns false and leaves
    /// Vector3.Zero when none are eligible.
    /// </summary>
    static bool TryPickPlantPosition(Vector3 lastPosition, bool nearbyOnly, out Vector3 blockCenter)
    {
        blockCenter = Vector3.Zero;
        int count = 0;
        for (int i = 0; i < temp_plants.Count; i++)
        {
            var plantCenter = temp_plants[i];
            if (used_plants.Contains(plantCenter))
                continue;
            if (nearbyOnly && Vector3.Distance(lastPosition, plantCenter) > 5)
                continue;
            count++;
            if (random.Next(count) == 0)
                blockCenter = plantCenter;
        }
        return count > 0;
    }

    /// <summary>
    /// Yields firstTarget, then random points inside the plant box, for 3 to 9 targets in total,
    /// since Random.Next(3, 10) excludes 10.
    /// </summary>
    static IEnumerable<Vector3> GetPlantTargets(Vector3 blockCenter, Vector3 plantSize, Vector3 firstTarget)
    {
        yield return firstTarget;
        int total_targets = random.Next(3, 10);
        for (int i = 1; i < total_targets; i++)
        {
            yield return GetRandomPointInPlantBlock(blockCenter, plantSize);
        }
    }

    /// <summary>
    /// Returns true with no waypoint when the straight line is clear, true with a waypoint when a
    /// two-segment detour is clear, and false otherwise.
    /// </summary>
    static bool TryPickPlantTarget(IBlockAccessor blockAccessor, BlockPos hiveWorldPos, Vector3 lastPosition, Vector3 blockCenter, Vector3 plantSize, out Vector3 target, out Vector3? waypoint, bool biasUpwards = false)
    {
        waypoint = null;
        target = GetRandomPointInPlantBlock(blockCenter, plantSize, biasUpwards);
        if (HasLineOfSight(blockAccessor, hiveWorldPos, lastPosition, target))
        {
            return true;
        }
        if (TryFindWaypoint(blockAccessor, hiveWorldPos, lastPosition, target, out var candidate))
        {
            waypoint = candidate;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each axis is uniform over the plant size centred on blockCenter; for example, width 0.6
    /// gives X offsets in [-0.3, 0.3). With biasUpwards, Y is fixed at the top, half the height
    /// above the centre.
    /// </summary>
    static Vector3 GetRandomPointInPlantBlock(Vector3 blockCenter, Vector3 plantSize, bool biasUpwards = false)
    {
        double w = plantSize.X;
        double halfW = w / 2.0;
        float px = (float)(random.NextDouble() * w - halfW);
        double d = plantSize.Z;
        double halfD = d / 2.0;
        float pz = (float)(random.NextDouble() * d - halfD);
        double h = plantSize.Y;
        double halfH = h / 2.0;
        float py = biasUpwards ? (float)halfH : (float)(random.NextDouble() * h - halfH);
        return blockCenter + new Vector3(px, py, pz);
    }

    /// <summary>
    /// Samples blocks every 0.4 along the line and also 0.25 to either side horizontally. It skips
    /// 0.25 at each end so the start and target blocks themselves do not count. Example: a length
    /// of 2 samples at 0.25, 0.65, 1.05 and 1.45, since 1.85 exceeds 1.75. Lines of length 0.5 or
    /// less count as clear.
    /// </summary>
    static bool HasLineOfSight(IBlockAccessor blockAccessor, BlockPos hiveWorldPos, Vector3 from, Vector3 to)
    {
        Vector3 delta = to - from;
        float distance = delta.Length();
        if (distance < 0.1f)
        {
            return true;
        }
        Vector3 direction = Vector3.Normalize(delta);
        float skipStart = 0.25f;
        float skipEnd = 0.25f;
        if (distance <= skipStart + skipEnd)
        {
            return true;
        }
        float checkStartDistance = skipStart;
        float checkEndDistance = distance - skipEnd;
        float sampleStep = 0.4f;
        float sideOffset = 0.25f;
        // This horizontal perpendicular is zero for a purely vertical line, so only the central
        // samples are tested then.
        Vector3 perpendicularRaw = new(-direction.Z, 0, direction.X);
        Vector3 perpendicular = perpendicularRaw.Length() > 0.001f ? Vector3.Normalize(perpendicularRaw) : Vector3.Zero;
        Vector3 offsetPos = perpendicular * sideOffset;
        Vector3 offsetNeg = perpendicular * -sideOffset;
        for (float dist = checkStartDistance; dist <= checkEndDistance; dist += sampleStep)
        {
            Vector3 sample = from + direction * dist;
            if (BlocksLineOfSight(blockAccessor.GetBlock(hiveWorldPos.AddCopy(sample.X, sample.Y, sample.Z))))
            {
                return false;
            }
            if (offsetPos != Vector3.Zero && BlocksLineOfSight(blockAccessor.GetBlock(hiveWorldPos.AddCopy(sample.X + offsetPos.X, sample.Y, sample.Z + offsetPos.Z))))
            {
                return false;
            }
            if (offsetNeg != Vector3.Zero && BlocksLineOfSight(blockAccessor.GetBlock(hiveWorldPos.AddCopy(sample.X + offsetNeg.X, sample.Y, sample.Z + offsetNeg.Z))))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Tries detours around the midpoint first, then around the start, then around the target, and
    /// returns the first that works.
    /// </summary>
    static bool TryFindWaypoint(IBlockAccessor blockAccessor, BlockPos hiveWorldPos, Vector3 from, Vector3 to, out Vector3 waypoint)
    {
        var mid = (from + to) * 0.5f;
        if (TryWaypointsAroundPosition(blockAccessor, hiveWorldPos, from, to, mid, offsets, out waypoint))
            return true;
        if (TryWaypointsAroundPosition(blockAccessor, hiveWorldPos, from, to, from, offsets, out waypoint))
            return true;
        if (TryWaypointsAroundPosition(blockAccessor, hiveWorldPos, from, to, to, offsets, out waypoint))
            return true;
        return false;
    }

    /// <summary>
    /// A candidate is accepted when both from→candidate and candidate→to are clear. The returned
    /// waypoint, however, lies half a block further out along the offset, from
    /// GetOuterEdgePosition.
    /// </summary>
    static bool TryWaypointsAroundPosition(IBlockAccessor blockAccessor, BlockPos hiveWorldPos, Vector3 from, Vector3 to, Vector3 basePos, Vector3[] offsets, out Vector3 waypoint)
    {
        waypoint = Vector3.Zero;
        foreach (var offset in offsets)
        {
            var candidate = basePos + offset;
            var outerEdgePosition = GetOuterEdgePosition(basePos, offset);
            if (HasLineOfSight(blockAccessor, hiveWorldPos, from, candidate) && HasLineOfSight(blockAccessor, hiveWorldPos, candidate, to))
            {
                waypoint = outerEdgePosition;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Extends each nonzero offset component by 0.5 away from basePos: (3, 0, 0) becomes (3.5, 0,
    /// 0), and (0, -1.5, 0) becomes (0, -2, 0).
    /// </summary>
    static Vector3 GetOuterEdgePosition(Vector3 basePos, Vector3 offset)
    {
        return basePos + new Vector3(
            offset.X != 0 ? offset.X + 0.5f * Math.Sign(offset.X) : 0,
            offset.Y != 0 ? offset.Y + 0.5f * Math.Sign(offset.Y) : 0,
            offset.Z != 0 ? offset.Z + 0.5f * Math.Sign(offset.Z) : 0);
    }

    /// <summary>
    /// Air (id 0) and missing blocks are clear. Liquids block even without collision boxes. Other
    /// blocks block only when they have a collision box, so blocks without one are seen through.
    /// </summary>
    static bool BlocksLineOfSight(Block block)
    {
        if (block is null || block.BlockId == 0)
        {
            return false;
        }
        if (block.IsLiquid())
        {
            return true;
        }
        return block.CollisionBoxes is not null && block.CollisionBoxes.Length > 0;
    }

    /// <summary>
    /// Three cases: fly straight to the spot in front of the entrance, go via one detour waypoint,
    /// or, when neither is clear, retrace every planned point in reverse before reaching the front
    /// of the entrance.
    /// </summary>
    static IEnumerable<Vector3> GetReturnPath(IBlockAccessor blockAccessor, BlockPos hiveWorldPos, Vector3 lastPosition, Vector3 beehiveEntrancePosition, Vector3 frontDirection)
    {
        var frontOfEntrance = GetFrontOfEntrance(beehiveEntrancePosition, frontDirection);
        if (HasLineOfSight(blockAccessor, hiveWorldPos, lastPosition, frontOfEntrance))
        {
            yield return frontOfEntrance;
        }
        else if (TryFindWaypoint(blockAccessor, hiveWorldPos, lastPosition, frontOfEntrance, out var waypoint))
        {
            yield return waypoint;
            yield return frontOfEntrance;
        }
        else
        {
            // The explicit type argument selects LINQ's Enumerable.Reverse, which returns a
            // sequence; List<T>.Reverse() would reverse temp_list in place and return nothing.
            foreach (var p in temp_list.Reverse<BeePlannedPathPoint>())
            {
                yield return p.Position;
            }
            yield return frontOfEntrance;
        }
    }

    /// <summary>
    /// A point half a block out from the entrance along frontDirection and 0.2 up. frontDirection
    /// must be nonzero, because normalising a zero vector yields NaN components.
    /// </summary>
    static Vector3 GetFrontOfEntrance(Vector3 beehiveEntrancePosition, Vector3 frontDirection)
    {
        return beehiveEntrancePosition + (Vector3.Normalize(frontDirection) * 0.5f) + Vector3.UnitY * 0.2f;
    }
}
