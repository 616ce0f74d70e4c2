using NorneRex.BlockEntities;
using NorneRex.Utilities;
using System.Diagnostics;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace NorneRex.Registry;

/// <summary>
/// Scans blocks around registered beehives in small batches on the server tick and keeps sets of
/// flower and crop positions. The batches round-robin across hives, so one large radius cannot
/// stall the tick.
/// </summary>
public class PlantPositionRegistry : IDisposable
{
    private readonly long tickListenerId;
    private readonly ICoreAPI api;
    /// <summary>
    /// Static and keyed by radius, so all hives with the same radius share one table. Entries are
    /// added in RegisterBeehive and never removed.
    /// </summary>
    private static readonly Dictionary<int, ScanOffsetTable> offsetTables = [];

    // Process 40 blocks per 20ms tick (~2000 blocks/sec).
    private const int blocks_per_tick = 40;
    private const int tick_interval_ms = 20;

    // Scan cursor walking through a beehive's precomputed offset table
    private class BeehiveScanCursor
    {
        /// <summary>
        /// Always in [0, table.Count); Advance wraps it back to 0.
        /// </summary>
        private int currentIndex;
        // Positions already counted as checked by CountAndSkipBlocksBelowY, not counted again when the cursor passes them
        private readonly HashSet<int> countedAhead = [];

        public BeehiveScanCursor(BlockPos hivePos, int radius)
        {
            HivePos = hivePos;
            Radius = radius;
        }

        public BlockPos HivePos { get; }
        public int Radius { get; }
        /// <summary>
        /// Capped at table.Count. Reaching the cap marks the initial scan as finished; after that
        /// the count never drops.
        /// </summary>
        public int BlocksCheckedCount { get; private set; }

        public BlockPos GetCurrentBlockPos(Dictionary<int, ScanOffsetTable> tables)
        {
            var (dx, dy, dz) = tables[Radius].GetOffset(currentIndex);
            return new BlockPos(HivePos.X + dx, HivePos.Y + dy, HivePos.Z + dz, HivePos.dimension);
        }

        public void Advance()
        {
            var table = PlantPositionRegistry.offsetTables[Radius];
            // Removing before the increment means a position already counted by
            // CountAndSkipBlocksBelowY is not counted a second time when the cursor reaches it.
            bool counted = countedAhead.Remove(currentIndex);
            currentIndex++;
            if (currentIndex >= table.Count) currentIndex = 0;
            if (!counted && BlocksCheckedCount < table.Count) BlocksCheckedCount++;
        }

        /// <summary>True when finishing a rescan (currentIndex wrapped to 0 after scanning all positions)</summary>
        public bool IsStartingNewCycle()
        {
            // Index 0 also occurs at the very start, so the count check separates a wrap after a
            // full pass from the first visit.
            return currentIndex == 0 && BlocksCheckedCount >= PlantPositionRegistry.offsetTables[Radius].Count;
        }

        public int GetCurrentIndex() => currentIndex;

        /// <summary>
        /// Finds blocks ahead of the cursor in the scan table matching (X,Z) with Y below floorY
        /// and counts them as checked. Use when a soil floor is discovered.
        /// </summary>
        public void CountAndSkipBlocksBelowY(int floorY, (int X, int Z) xz, Dictionary<int, ScanOffsetTable> tables)
        {
            var table = tables[Radius];

            // Walks only forward to the end of the table and never wraps, so matching positions
            // before the cursor are not marked.
            for (int i = currentIndex + 1; i < table.Count; i++)
            {
                var (dx, dy, dz) = table.GetOffset(i);
                int wx = HivePos.X + dx;
                int wz = HivePos.Z + dz;
                int wy = HivePos.Y + dy;

                if (wx == xz.X && wz == xz.Z && wy < floorY)
                {
                    // Add returns false for an index already marked, and the cap keeps the count
                    // at or below table.Count.
                    if (BlocksCheckedCount < table.Count && countedAhead.Add(i)) BlocksCheckedCount++;
                }
            }
        }

        /// <summary>Fraction of a full rescan completed in the current cycle (0-1)</summary>
        public float GetRescanProgress(Dictionary<int, ScanOffsetTable> tables)
        {
            var table = tables[Radius];
            if (table.Count == 0) return 0;
            // Still in initial scan → no rescan yet
            if (BlocksCheckedCount < table.Count) return 0;
            // Example: with 1200 offsets and the cursor at 300, progress is 0.25.
            return (float)currentIndex / table.Count;
        }
    }

    /// <summary>
    /// Precomputed block offsets within a spherical radius, sorted by vertical distance
    /// and then by horizontal distance from the center.
    /// </summary>
    private class ScanOffsetTable
    {
        private readonly (int dx, int dy, int dz)[] offsets;

        public int Count => offsets.Length;

        /// <summary>
        /// Example for radius 1: 7 offsets. The order is center, then the four horizontal
        /// neighbours, then (0,-1,0), then (0,1,0). Any radius of 0 or more includes the center, so
        /// Count is at least 1.
        /// </summary>
        public ScanOffsetTable(int radius)
        {
            int radiusSq = radius * radius;

            var entries = new List<(int dx, int dy, int dz, int verticalDistance, int horizontalDistSq)>();

            for (int dy = -radius; dy <= radius; dy++)
                for (int dx = -radius; dx <= radius; dx++)
                    for (int dz = -radius; dz <= radius; dz++)
                    {
                        int distSq = (dx * dx) + (dy * dy) + (dz * dz);
                        // Inclusive bound: offsets exactly at the radius are kept.
                        if (distSq > radiusSq) continue;

                        int verticalDistance = Math.Abs(dy);
                        int horizontalDistSq = (dx * dx) + (dz * dz);
                        entries.Add((dx, dy, dz, verticalDistance, horizontalDistSq));
                    }

            // OrderBy and ThenBy are stable, so ties keep the loop order: dy ascending, then dx,
            // then dz.
            offsets = entries
                .OrderBy(o => o.verticalDistance)
                .ThenBy(o => o.horizontalDistSq)
                .Select(o => (o.dx, o.dy, o.dz))
                .ToArray();
        }

        public (int dx, int dy, int dz) GetOffset(int index) => offsets[index];
    }

    // Track which flowers and crops are within beehive/apiary radius (with spherical radius checks)
    private readonly HashSet<StructVec3i> flowerPositions = [];
    private readonly HashSet<StructVec3i> cropPositions = [];

    // Track which beehives are registered with their BlockPos and scan position
    private readonly Dictionary<StructVec3i, BeehiveScanCursor> beehives = [];

    // Column-level soil floor cache: (X, Z) → lowest Y where a soil block with soil below was found.
    // Positions below that Y in the same column are skipped.
    // Cleared each time any active beehive starts a new rescan cycle (the cursor wraps to 0).
    private readonly Dictionary<(int X, int Z), int> soilFloorCache = [];

    public event Action<BlockPos, int>? FlowerEvent;
    public event Action<BlockPos, int>? CropEvent;

    /// <summary>
    /// The scan runs only on the server. On the client no listener is registered and tickListenerId
    /// stays 0.
    /// </summary>
    public PlantPositionRegistry(ICoreAPI api)
    {
        this.api = api;

        if (api.Side.IsServer())
        {
            tickListenerId = api.Event.RegisterGameTickListener(OnTick, tick_interval_ms);
        }
    }

    public void Dispose()
    {
        // I'm not sure is this necessary, but making an implementation of GC finalyzer is out of my scope
        GC.SuppressFinalize(this);
        // Unregister any game tick listeners
        api.Event.UnregisterGameTickListener(tickListenerId);

        // offsetTables is static and outlives this instance.
        beehives.Clear();
        flowerPositions.Clear();
        cropPositions.Clear();
        FlowerEvent = null;
        CropEvent = null;
    }

    /// <summary>
    /// Index into beehives.Values for the round robin. It can exceed the count after hives are
    /// removed, and the modulo in GetNextBlockToCheck brings it back in range.
    /// </summary>
    private int lastScannedBeehiveIndex = 0;

    // --- Public API ---

    public void RegisterBeehive(BlockPos pos, int radius)
    {
        var hivePos = StructVec3i.FromBlockPos(pos);
        // Registering a position again keeps the first radius and the existing scan progress.
        if (!beehives.ContainsKey(hivePos))
        {
            if (!offsetTables.ContainsKey(radius))
            {
                offsetTables[radius] = new(radius);
            }
            beehives[hivePos] = new BeehiveScanCursor(pos, radius);
        }
    }

    public void UnregisterBeehive(BlockPos pos)
    {
        var hivePos = StructVec3i.FromBlockPos(pos);
        // Plant positions already found stay in the sets; only the cursor is dropped.
        beehives.Remove(hivePos);
    }

    /// <summary>
    /// Get flower and crop positions found so far within the beehive's spherical radius.
    /// The background scan continuously fills in missed blocks.
    /// </summary>
    public (IEnumerable<BlockPos> flowers, IEnumerable<BlockPos> crops, float flowerScanProgress, float flowerRescanProgress) GetPlantsNearPosition(BlockPos hivePos, int radius)
    {
        int radiusSq = radius * radius;
        var hiveStructPos = StructVec3i.FromBlockPos(hivePos);

        // These queries are lazy. They are filtered when the caller enumerates them, against the
        // sets as they are at that moment.
        var flowers = flowerPositions
            .Where(p => IsWithinSphericalRadius(hivePos, p, radiusSq))
            .Select(p => new BlockPos(p.X, p.Y, p.Z, hivePos.dimension));

        var crops = cropPositions
            .Where(p => IsWithinSphericalRadius(hivePos, p, radiusSq))
            .Select(p => new BlockPos(p.X, p.Y, p.Z, hivePos.dimension));

        // Get scan progress from the cursor (progress stays complete if the beehive is not registered)
        float progress = 1.0f;
        float rescanProgress = 0f;
        if (beehives.TryGetValue(hiveStructPos, out var cursor))
        {
            var table = offsetTables[cursor.Radius];
            if (table.Count > 0)
            {
                // Example: 300 of 1200 offsets checked gives 0.25.
                progress = Math.Min(1.0f, (float)cursor.BlocksCheckedCount / table.Count);
                rescanProgress = cursor.GetRescanProgress(offsetTables);
            }
        }

        return (flowers, crops, progress, rescanProgress);
    }

    /// <summary>
    /// Get counts of flowers and crops + scan progress within the beehive's radius.
    /// </summary>
    public (int flowerCount, int cropCount, float flowerScanProgress, float flowerRescanProgress) GetPlantCountsNearPosition(BlockPos hivePos, int radius)
    {
        int radiusSq = radius * radius;

        int flowerCount = flowerPositions.Count(p => IsWithinSphericalRadius(hivePos, p, radiusSq));
        int cropCount = cropPositions.Count(p => IsWithinSphericalRadius(hivePos, p, radiusSq));

        float progress = 0f;
        float rescanProgress = 0f;

        var hiveStructPos = StructVec3i.FromBlockPos(hivePos);
        if (beehives.TryGetValue(hiveStructPos, out var cursor))
        {
            var table = offsetTables[cursor.Radius];
            if (table.Count > 0)
            {
                progress = Math.Min(1.0f, (float)cursor.BlocksCheckedCount / table.Count);
                rescanProgress = cursor.GetRescanProgress(offsetTables);
            }
        }

        return (flowerCount, cropCount, progress, rescanProgress);
    }

    /// <summary>
    /// Add a plant position found by the event hook (e.g., bee pollination).
    /// </summary>
    public void AddPlantPosition(BlockPos pos, Block block)
    {
        var plantPos = new StructVec3i(pos.X, pos.Y, pos.Z);

        // Crop is tested first, and each branch removes the position from the other set, so a
        // position is in at most one set.
        if (block.IsCrop())
        {
            cropPositions.Add(plantPos);
            flowerPositions.Remove(plantPos);
            CropEvent?.Invoke(pos, 1);
        }
        else if (block.IsFlower(api.World.BlockAccessor, pos))
        {
            flowerPositions.Add(plantPos);
            cropPositions.Remove(plantPos);
            FlowerEvent?.Invoke(pos, 1);
        }
    }

    /// <summary>
    /// Remove a plant position from registry (e.g., flower/crop was broken or fully grown).
    /// </summary>
    public void RemovePlantPosition(BlockPos pos, Block block)
    {
        var plantPos = new StructVec3i(pos.X, pos.Y, pos.Z);

        // Remove from both registries
        flowerPositions.Remove(plantPos);
        cropPositions.Remove(plantPos);

        // The event kind follows the block passed in, not which set held the position.
        if (block.IsCrop())
        {
            CropEvent?.Invoke(pos, -1);
        }
        else if (block.IsFlower(api.World.BlockAccessor, pos))
        {
            FlowerEvent?.Invoke(pos, -1);
        }
    }

    /// <summary>
    /// Count how many registered beehive positions are within the given radius.
    /// </summary>
    public int CountBeehivesInRadius(BlockPos pos, int radius)
    {
        int radiusSq = radius * radius;
        var posStruct = StructVec3i.FromBlockPos(pos);

        int count = 0;
        foreach (var (hivePos, _) in beehives)
        {
            if (IsWithinSphericalRadius(hivePos, posStruct, radiusSq))
                count++;
        }
        return count;
    }

    public float GetBeehiveBoostEffectiveness(BlockPos plantPos)
    {
        var config = Config.Instance;
        var beehiveRadius = config.BeehiveRadius;
        var boostDistance = config.PlantsFullBoostDistanceToHive;
        var radiusSq = beehiveRadius * beehiveRadius;
        // Example: radius 10 and boost distance 4 give a drop-off of 6. A plant at distance 7 gets
        // 1 - 3/6 = 0.5. The Max(1, ...) prevents a division by zero when the boost distance
        // reaches the radius.
        var clampedRange = Math.Clamp(boostDistance, 1, beehiveRadius);
        var dropOffRange = Math.Max(1, beehiveRadius - clampedRange);
        var effectiveness = 0f;

        foreach (var (hivePos, _) in beehives)
        {
            if (!IsWithinSphericalRadius(plantPos, hivePos, radiusSq)) continue;

            var blockPos = new BlockPos(hivePos.X, hivePos.Y, hivePos.Z, plantPos.dimension);
            if (api.World.BlockAccessor.GetBlockEntity(blockPos) is not BlockEntityReusableBeehive hive) continue;

            if (hive.BeePopulation < config.MinBeesForPlantBoost)
                continue;

            var distance = blockPos.DistanceTo(plantPos);
            // Full effectiveness within boost range, then linear drop-off to 0 at boostRange + dropOffRange
            float blockEffectiveness = distance <= clampedRange
                ? 1.0f
                : Math.Clamp(1.0f - (distance - clampedRange) / dropOffRange, 0f, 1f);
            // Contributions from several qualifying hives add up, and the total is capped at 1.
            effectiveness += blockEffectiveness;

            if (effectiveness >= 1)
            {
                return 1f;
            }
        }

        return Math.Min(effectiveness, 1);
    }

    public static bool IsWithinSphericalRadius(BlockPos center, StructVec3i pos, int radiusSq)
    {
        int dx = pos.X - center.X;
        int dy = pos.Y - center.Y;
        int dz = pos.Z - center.Z;
        return (dx * dx) + (dy * dy) + (dz * dz) <= radiusSq;
    }

    public static bool IsWithinSphericalRadius(StructVec3i center, StructVec3i pos, int radiusSq)
    {
        int dx = pos.X - center.X;
        int dy = pos.Y - center.Y;
        int dz = pos.Z - center.Z;
        return (dx * dx) + (dy * dy) + (dz * dz) <= radiusSq;
    }

    // ── Gameticks ──

    private void OnTick(float dt)
    {
        // Times the whole batch. A warning is logged when one tick takes longer than 0.2 s.
        var sw = Stopwatch.StartNew();

        // No active beehives, nothing to scan
        if (beehives.Count == 0) return;

        // Process up to blocks_per_tick position checks per game tick, round-robin across active beehives
        var accessor = api.World.BlockAccessor;

        for (int checked_ = 0; checked_ < blocks_per_tick; checked_++)
        {
            var next = GetNextBlockToCheck();
            if (next == null) break;

            var (cursor, plantPos) = next.Value;
            // Advancing before any check means every continue below still moves the cursor
            // forward.
            cursor.Advance();

            // Skip if the column is already known to be soil (soil floor above this position)
            var colKey = (plantPos.X, plantPos.Z);
            // A position below a known soil floor is skipped but has already been counted as
            // checked by Advance.
            if (soilFloorCache.TryGetValue(colKey, out int knownFloorY) && plantPos.Y < knownFloorY)
                continue;

            var block = accessor.GetBlock(plantPos);

            // No block → remove from registries
            if (block == null || block.BlockId == 0)
            {
                var plantStructPos = new StructVec3i(plantPos.X, plantPos.Y, plantPos.Z);
                flowerPositions.Remove(plantStructPos);
                cropPositions.Remove(plantStructPos);
                continue;
            }

            // Post-process: if this is a soil block with a soil block below, cache this position
            // as the floor and skip all positions below in the same column.
            if (block is BlockSoil)
            {
                var below = accessor.GetBlock(plantPos.DownCopy(1));
                if (below is BlockSoil)
                {
                    bool isNewFloor = false;
                    // Only a lower floor replaces the cached one, so the cache holds the lowest
                    // soil-on-soil Y seen in the column.
                    if (!soilFloorCache.TryGetValue(colKey, out int existingFloorY) || plantPos.Y < existingFloorY)
                    {
                        soilFloorCache[colKey] = plantPos.Y;
                        isNewFloor = true;
                    }

                    if (isNewFloor)
                    {
                        // Skipping only on a new floor avoids walking the rest of the table again
                        // for a column that is already known.
                        cursor.CountAndSkipBlocksBelowY(plantPos.Y, colKey, offsetTables);
                    }
                }
            }

            // Check if the block is a crop first (more specific), then flower
            var structPos = new StructVec3i(plantPos.X, plantPos.Y, plantPos.Z);

            // Soil blocks also reach this point and end up removed from both sets.
            if (PlantRecognitionUtilities.IsCrop(block))
            {
                cropPositions.Add(structPos);
                flowerPositions.Remove(structPos);
            }
            else if (PlantRecognitionUtilities.IsFlower(block, accessor, plantPos))
            {
                flowerPositions.Add(structPos);
                cropPositions.Remove(structPos);
            }
            else
            {
                // Block is neither crop nor flower → remove from both registries
                flowerPositions.Remove(structPos);
                cropPositions.Remove(structPos);
            }
        }

        sw.Stop();
        if (sw.Elapsed.TotalSeconds > 0.2)
        {
            var logger = api.ModLoader.GetModSystem<NorneRexModSystem>()?.Mod?.Logger;
            if (logger != null) logger.Warning($"{nameof(PlantPositionRegistry)} {nameof(OnTick)} took {sw.Elapsed.TotalSeconds:F2}s (beehives: {beehives.Count}).");
        }
    }

    /// <summary>
    /// Round-robin across active beehives and pick the next block to check.
    /// If no beehives exist, returns null.
    /// Prioritizes positions that haven't been checked yet before re-checking already-scanned ones.
    /// </summary>
    private (BeehiveScanCursor cursor, BlockPos pos)? GetNextBlockToCheck()
    {
        if (beehives.Count == 0) return null;

        // Check if any beehive still has unchecked positions.
        // If a beehive has been partially checked (BlocksCheckedCount < table.Count),
        // we should finish its initial scan before cycling back to check other beehives twice.
        bool allComplete = true;
        // Stops at the first hive whose initial scan is unfinished.
        foreach (var cursor in beehives.Values)
        {
            var table = offsetTables[cursor.Radius];
            if (cursor.BlocksCheckedCount < table.Count)
            {
                allComplete = false;
                break;
            }
        }

        // If any beehive lacks complete coverage, pick the cursor with the fewest blocks checked
        BeehiveScanCursor? selectedCursor = null;

        if (!allComplete)
        {
            int minChecked = int.MaxValue;
            foreach (var cursor in beehives.Values)
            {
                // Strict less-than, so on ties the first hive in enumeration order wins.
                if (cursor.BlocksCheckedCount < minChecked)
                {
                    minChecked = cursor.BlocksCheckedCount;
                    selectedCursor = cursor;
                }
            }
        }
        else
        {
            // All complete — round robin to verify/expire stale entries
            var hiveList = beehives.Values.ToList();
            // Increments before use, so with several hives the first pick after completion is
            // index 1, not 0.
            lastScannedBeehiveIndex = (lastScannedBeehiveIndex + 1) % hiveList.Count;
            selectedCursor = hiveList[lastScannedBeehiveIndex];
        }

        if (selectedCursor == null)
            return null;

        // Clear the column-level soil floor cache when a beehive starts a new rescan cycle.
        // This lets us skip checking plant blocks below any soil block we find again.
        if (selectedCursor.IsStartingNewCycle())
            soilFloorCache.Clear();

        var pos = selectedCursor.GetCurrentBlockPos(offsetTables);
        return (selectedCursor, pos);
    }
}

/// <summary>
/// Value equality makes this usable as a HashSet or Dictionary key. It has no dimension, so the
/// same X, Y, Z in different dimensions is one key.
/// </summary>
public readonly record struct StructVec3i(int X, int Y, int Z)
{
    public static StructVec3i FromBlockPos(BlockPos pos)
    {
        return new StructVec3i(pos.X, pos.Y, pos.Z);
    }
}
