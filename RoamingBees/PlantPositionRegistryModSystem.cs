/*
 * Tracks where flowers and crops stand around registered beehives, server side only. Every tick, a
 * listener checks up to 20 blocks. Each block is taken from one hive's cursor, which walks a
 * shared precomputed sphere of offsets ordered by vertical and then horizontal distance; the
 * result is added to or removed from one flower set and one crop set shared by all hives. While
 * any hive is still on its first pass, the least-progressed hive is served; after that, hives are
 * served round-robin and their cursors wrap around to rescan. A per-column soil-floor cache lets
 * cursors skip blocks that lie below two stacked soil blocks. AddPlantPosition and
 * RemovePlantPosition update the sets directly and raise +1 or -1 events, while the query methods
 * filter the sets by sphere radius.
 */
using System.Diagnostics;

using RoamingBees.Utilities;

using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace RoamingBees;

public class PlantPositionRegistryModSystem : ModSystem
{
    /// <summary>
    /// At the 20 ms interval, this caps the scan at roughly 1000 blocks per second, shared across
    /// all hives.
    /// </summary>
    private const int blocks_per_tick = 20;
    private const int tick_interval_ms = 20;
    /// <summary>
    /// Static, so one table per radius is shared by every hive using that radius and by every
    /// instance of this system.
    /// </summary>
    private static readonly Dictionary<int, ScanOffsetTable> offsetTables = [];

    private readonly Dictionary<StructVec3i, BeehiveScanCursor> beehives = [];
    private readonly HashSet<StructVec3i> flowerPositions = [];
    private readonly HashSet<StructVec3i> cropPositions = [];
    /// <summary>
    /// Maps an (x, z) column to the lowest Y found so far where soil sits on soil. The cache is
    /// shared by all hives.
    /// </summary>
    private readonly Dictionary<(int, int), int> soilFloorCache = [];
    
    /// <summary>
    /// Stays null on the client, because Start registers the listener only on the server.
    /// </summary>
    private long? tickListenerId = null;
    /// <summary>
    /// Starts at -1 so that the first round-robin step lands on index 0.
    /// </summary>
    private int lastScannedBeehiveIndex = -1;

    /// <summary>
    /// The int is +1 when a position is added and -1 when it is removed.
    /// </summary>
    public event Action<BlockPos, int>? FlowerEvent;
    public event Action<BlockPos, int>? CropEvent;
    public ICoreAPI Api { get; private set; } = null!;

    /// <summary>
    /// Lower than RoamingBeesModSystem's 0.12, so this system starts first.
    /// </summary>
    public override double ExecuteOrder() => 0.1;

    public override void Start(ICoreAPI api)
    {
        Api = api;
        if (api.Side.IsServer())
        {
            // This registers our PERSISTENT background task.
            tickListenerId = api.Event.RegisterGameTickListener(OnTick, tick_interval_ms, 0);
        }
    }

    public override void Dispose()
    {
        if (Api is not null && tickListenerId.HasValue)
        {
            Api.Event.UnregisterGameTickListener(tickListenerId.Value);
        }

        beehives.Clear();
        flowerPositions.Clear();
        cropPositions.Clear();

        FlowerEvent = null;
        CropEvent = null;
    }

    #region Public Methods
    /// <summary>
    /// A second registration at the same position is ignored, even with a different radius. The
    /// offset table for a radius is built only once.
    /// </summary>
    public void RegisterBeehive(BlockPos pos, int radius)
    {
        var key = StructVec3i.FromBlockPos(pos);
        if (beehives.ContainsKey(key)) return;

        // Pre-warm the offset table for the radius being used
        if (!offsetTables.ContainsKey(radius))
        {
            offsetTables[radius] = new ScanOffsetTable(radius);
        }

        beehives[key] = new BeehiveScanCursor(pos, radius);
    }

    /// <summary>
    /// Removing an unknown position does nothing. Plants found for this hive stay in the shared
    /// sets.
    /// </summary>
    public void UnregisterBeehive(BlockPos pos)
    {
        var key = StructVec3i.FromBlockPos(pos);
        beehives.Remove(key);
    }

    /// <summary>
    /// The two sequences are lazy LINQ queries over the live sets; they filter when enumerated, and
    /// the sets must not change during that enumeration. Progress uses the cursor's registered
    /// radius, not the radius argument. For a hive that isn't registered, this reports scanProgress
    /// 1 and rescanProgress 0.
    /// </summary>
    public (IEnumerable<BlockPos> Flowers, IEnumerable<BlockPos> Crops, float scanProgress, float rescanProgress) GetPlantsNearPosition(BlockPos hivePos, int radius)
    {
        var radiusSq = radius * radius;
        var hivePosKey = StructVec3i.FromBlockPos(hivePos);
        var flowers = flowerPositions
            .Where(p => Overlaps.IsWithinSphericalRadius(hivePos, p, radiusSq))
            .Select(p => new BlockPos(p.X, p.Y, p.Z, hivePos.dimension));

        var crops = cropPositions
            .Where(p => Overlaps.IsWithinSphericalRadius(hivePos, p, radiusSq))
            .Select(p => new BlockPos(p.X, p.Y, p.Z, hivePos.dimension));

        var scanProgress = 1.0f;
        var rescanProgress = 0.0f;
        if (beehives.TryGetValue(hivePosKey, out var cursor))
        {
            var table = offsetTables[cursor.Radius];
            if (table.Count > 0)
            {
                // Example: with radius 2 the table holds 33 offsets, so 11 checked blocks gives
                // 0.33. BlocksCheckedCount is capped at Count, so this never exceeds 1.
                scanProgress = Math.Min(1.0f, (float)cursor.BlocksCheckedCount / table.Count);
                rescanProgress = cursor.GetRescanProgress(offsetTables);
            }
        }

        return (flowers, crops, scanProgress, rescanProgress);
    }

    /// <summary>
    /// Counts eagerly, unlike GetPlantsNearPosition. For a hive that isn't registered, this reports
    /// scanProgress 0.
    /// </summary>
    public (int Flowers, int Crops, float scanProgress, float rescanProgress) GetPlantCountsNearPosition(BlockPos hivePos, int radius)
    {
        var radiusSq = radius * radius;
        var flowerCount = flowerPositions.Count(p => Overlaps.IsWithinSphericalRadius(hivePos, p, radiusSq));
        var cropCount = cropPositions.Count(p => Overlaps.IsWithinSphericalRadius(hivePos, p, radiusSq));

        // Get the current scan progress for this exact hive.
        var scanProgress = 0.0f;
        var rescanProgress = 0.0f;
        var hivePosKey = StructVec3i.FromBlockPos(hivePos);
        if (beehives.TryGetValue(hivePosKey, out var cursor))
        {
            var table = offsetTables[cursor.Radius];
            if (table.Count > 0)
            {
                scanProgress = Math.Min(1.0f, (float)cursor.BlocksCheckedCount / table.Count);
                rescanProgress = cursor.GetRescanProgress(offsetTables);
            }
        }

        return (flowerCount, cropCount, scanProgress, rescanProgress);
    }

    public void AddPlantPosition(BlockPos pos, Block block)
    {
        if (Api is null) return;
        var structVec3i = new StructVec3i(pos.X, pos.Y, pos.Z);

        // Crop is tested first, so a block that is both a crop and a flower counts as a crop.
        // Removing the position from the other set keeps it in at most one set. The event fires
        // even if the position was already present.
        if (block.IsCrop())
        {
            cropPositions.Add(structVec3i);
            flowerPositions.Remove(structVec3i);
            CropEvent?.Invoke(pos, 1);
        }
        else if (block.IsFlower(Api.World.BlockAccessor, pos))
        {
            flowerPositions.Add(structVec3i);
            cropPositions.Remove(structVec3i);
            FlowerEvent?.Invoke(pos, 1);
        }
    }

    /// <summary>
    /// The position leaves both sets whatever the block is. The block argument only decides which
    /// event fires, and none fires when the block is neither a crop nor a flower.
    /// </summary>
    public void RemovePlantPosition(BlockPos pos, Block block)
    {
        if (Api is null) return;
        var structVec3i = new StructVec3i(pos.X, pos.Y, pos.Z);

        flowerPositions.Remove(structVec3i);
        cropPositions.Remove(structVec3i);
        if (block.IsCrop())
        {
            CropEvent?.Invoke(pos, -1);
        }
        else if (block.IsFlower(Api.World.BlockAccessor, pos))
        {
            FlowerEvent?.Invoke(pos, -1);
        }
    }

    /// <summary>
    /// Counts every registered hive within the radius, including one standing exactly at pos.
    /// </summary>
    public int CountBeehivesInRadius(BlockPos pos, int radius)
    {
        var radiusSq = radius * radius;
        var center = StructVec3i.FromBlockPos(pos);
        var count = 0;
        foreach (var (hivePos, _) in beehives)
        {
            if (Overlaps.IsWithinSphericalRadius(hivePos, center, radiusSq))
            {
                count++;
            }
        }

        return count;
    }
    #endregion

    #region Background Task
    private void OnTick(float dt)
    {
        if (Api is null) return;

        var stopwatch = Stopwatch.StartNew(); // Start a timer to measure execution time


        if (beehives.Count is 0) return;
        var blockAccessor = Api.World.BlockAccessor;

        for (var i = 0; i < blocks_per_tick; i++)
        {
            var blockToCheck = GetNextBlockToCheck();
            if (blockToCheck is null) break;

            var (cursor, currentBlockPos) = blockToCheck.Value;

            // Positions below a cached soil floor are advanced past without reading the block.
            // Advance does not count them again if CountAndSkipBlocksBelowY already counted them.
            if (soilFloorCache.TryGetValue((currentBlockPos.X, currentBlockPos.Z), out var floorY))
            {
                if (currentBlockPos.Y < floorY)
                {
                    cursor.Advance();
                    continue;
                }
            }

            // The cursor moves before the block is classified, so every continue below still
            // leaves it on the next offset.
            cursor.Advance();
            var currentBlock = blockAccessor.GetBlock(currentBlockPos);
            var structVec3i = new StructVec3i(currentBlockPos.X, currentBlockPos.Y, currentBlockPos.Z);

            // Block id 0 counts as empty, so any plant recorded at this position is dropped.
            if (currentBlock is null || currentBlock.BlockId is 0)
            {
                flowerPositions.Remove(structVec3i);
                cropPositions.Remove(structVec3i);
                continue;
            }

            // Example: soil at Y=60 over soil at Y=59 sets the column floor to 60, unless a lower
            // floor is already cached. Later offsets of this cursor in that column with Y<60 are
            // then counted ahead and skipped. The soil block itself still goes through the plant
            // classification below.
            if (currentBlock is BlockSoil)
            {
                var belowBlock = blockAccessor.GetBlock(currentBlockPos.DownCopy());
                if (belowBlock is BlockSoil)
                {
                    var cacheKey = (currentBlockPos.X, currentBlockPos.Z);
                    var updatedCache = false;
                    if (!soilFloorCache.TryGetValue(cacheKey, out var cachedFloorY) || currentBlockPos.Y < cachedFloorY)
                    {
                        soilFloorCache[cacheKey] = currentBlockPos.Y;
                        updatedCache = true;
                    }

                    if (updatedCache)
                    {
                        cursor.CountAndSkipBlocksBelowY(currentBlockPos.Y, cacheKey, offsetTables);
                    }
                }
            }

            if (currentBlock.IsCrop())
            {
                cropPositions.Add(structVec3i);
                flowerPositions.Remove(structVec3i);
            }
            else if (currentBlock.IsFlower(blockAccessor, currentBlockPos))
            {
                flowerPositions.Add(structVec3i);
                cropPositions.Remove(structVec3i);
            }
            else
            {
                flowerPositions.Remove(structVec3i);
                cropPositions.Remove(structVec3i);
            }
        }


        stopwatch.Stop();
        // Only ticks slower than 0.2 s are logged.
        if (stopwatch.Elapsed.TotalSeconds > 0.2)
            Mod.Logger.Warning($"{nameof(PlantPositionRegistryModSystem)} {nameof(OnTick)} took {stopwatch.Elapsed.TotalSeconds:F2}s (beehives: {beehives.Count}).");
    }

    /// <summary>
    /// Returns the cursor to use and the block position it currently points at. The soil cache may
    /// be cleared as a side effect.
    /// </summary>
    private (BeehiveScanCursor Cursor, BlockPos Pos)? GetNextBlockToCheck()
    {
        if (beehives.Count is 0) return null;

        // --- Periodic Scan Strategy ---

        var allInitialScansFinished = true;
        foreach (var cursor in beehives.Values)
        {
            var table = offsetTables[cursor.Radius];
            // Counts added ahead by the soil skip count toward the first pass, so the first pass
            // can finish before the cursor index reaches the end.
            if (cursor.BlocksCheckedCount < table.Count)
            {
                allInitialScansFinished = false;
                break;
            }
        }

        BeehiveScanCursor? cursorToProcess = null;

        if (!allInitialScansFinished)
        {
            // If any hive is still doing its first scan, find the one with the lowest progress.
            var lowestProgressRatio = float.MaxValue;
            foreach (var cursor in beehives.Values)
            {
                var table = offsetTables[cursor.Radius];
                if (cursor.BlocksCheckedCount < table.Count)
                {
                    // Comparing ratios rather than raw counts lets hives with different radii
                    // advance at an even pace.
                    var progressRatio = (float)cursor.BlocksCheckedCount / table.Count;
                    if (progressRatio < lowestProgressRatio)
                    {
                        lowestProgressRatio = progressRatio;
                        cursorToProcess = cursor;
                    }
                }
            }
        }
        else
        {
            // If all initial scans are done, switch to round-robin for continuous updates.
            var beehiveList = beehives.Values.ToList();
            // The modulo keeps the index valid after hives are removed. Example: with 3 hives and
            // last index 2, the next index is 0.
            lastScannedBeehiveIndex = (lastScannedBeehiveIndex + 1) % beehiveList.Count;
            cursorToProcess = beehiveList[lastScannedBeehiveIndex];
        }

        if (cursorToProcess is null) return null;

        // When a cycle is starting fresh, clear the soil cache to allow re-scanning for soil spires.
        if (cursorToProcess.IsStartingNewCycle())
        {
            // The cache is shared, so one hive starting a new cycle clears the floors recorded for
            // every hive.
            soilFloorCache.Clear();
        }

        var currentBlockPos = cursorToProcess.GetCurrentBlockPos(offsetTables);
        return (cursorToProcess, currentBlockPos);
    }
    #endregion

    /// <summary>
    /// Holds one hive's position in its offset table. BlocksCheckedCount measures the first pass
    /// and stays capped at the table size.
    /// </summary>
    private class BeehiveScanCursor(BlockPos hivePos, int radius)
    {
        private int currentIndex = 0;
        // Positions already counted as checked by CountAndSkipBlocksBelowY, not counted again when the cursor passes them
        private readonly HashSet<int> countedAhead = [];

        public BlockPos HivePos { get; } = hivePos;
        public int Radius { get; } = radius;
        public int BlocksCheckedCount { get; private set; } = 0;

        public BlockPos GetCurrentBlockPos(Dictionary<int, ScanOffsetTable> tables)
        {
            var (dx, dy, dz) = tables[Radius].GetOffset(currentIndex);
            return new BlockPos(HivePos.X + dx, HivePos.Y + dy, HivePos.Z + dz, HivePos.dimension);
        }

        /// <summary>
        /// Reads the static offsetTables rather than a passed-in dictionary. Example: with 33
        /// offsets, index 32 wraps to 0.
        /// </summary>
        public void Advance()
        {
            var totalOffsets = offsetTables[Radius].Count;
            // An index that was already counted ahead is removed here, so it adds nothing to the
            // count now.
            var counted = countedAhead.Remove(currentIndex);
            currentIndex++;
            if (currentIndex >= totalOffsets)
                currentIndex = 0; // End of this hive's scan, loop back to start
            if (!counted && BlocksCheckedCount < totalOffsets)
                BlocksCheckedCount++;
        }

        /// <summary>
        /// True only after a full first pass, and only while the cursor sits at index 0. Advance
        /// moves the cursor off 0, so this happens once per lap.
        /// </summary>
        public bool IsStartingNewCycle() => currentIndex is 0 && BlocksCheckedCount >= offsetTables[Radius].Count;
        public int GetCurrentIndex() => currentIndex;

        /// <summary>
        /// Walks every offset after the current index. Those in the given column below floorY are
        /// counted once each toward the first pass, since HashSet.Add returns false for repeats.
        /// The index does not move; the skipping itself happens in OnTick through the soil cache.
        /// </summary>
        public void CountAndSkipBlocksBelowY(int floorY, (int x, int z) xz, Dictionary<int, ScanOffsetTable> tables)
        {
            var table = tables[Radius];

            for (int i = currentIndex + 1; i < table.Count; i++)
            {
                var (dx, dy, dz) = table.GetOffset(i);
                var checkX = HivePos.X + dx;
                var checkZ = HivePos.Z + dz;
                var checkY = HivePos.Y + dy;

                if (checkX == xz.x && checkZ == xz.z && checkY < floorY)
                {
                    if (BlocksCheckedCount < table.Count && countedAhead.Add(i))
                        BlocksCheckedCount++;
                }
            }
        }

        /// <summary>
        /// Example: on a rescan at index 11 of 33, this returns 0.33.
        /// </summary>
        public float GetRescanProgress(Dictionary<int, ScanOffsetTable> tables)
        {
            var table = tables[Radius];
            if (table.Count is 0) return 0.0f;

            // If initial scan isn't done, it's not a rescan, so progress is 0.
            if (BlocksCheckedCount < table.Count) return 0.0f;

            // The index wraps around, so it represents the progress through the current cycle.
            return (float)currentIndex / table.Count;
        }
    }

    // A simple class to pre-calculate and cache the spherical offsets for a given radius.
    // This is much more efficient than calculating the order from scratch for every hive, every tick.
    private class ScanOffsetTable
    {
        private readonly (int dx, int dy, int dz)[] offsets;
        public int Count => offsets.Length;

        /// <summary>
        /// Keeps every integer offset whose squared length is at most radius². Radius 1 gives 7
        /// offsets and radius 2 gives 33. A negative radius leaves the table empty, which the Count
        /// checks guard against.
        /// </summary>
        public ScanOffsetTable(int radius)
        {
            var radiusSq = radius * radius;
            var sphereOffsets = new List<(int dx, int dy, int dz, int verticalDistance, int horizontalDistanceSq)>();

            for (int y = -radius; y <= radius; y++)
            {
                for (int x = -radius; x <= radius; x++)
                {
                    for (int z = -radius; z <= radius; z++)
                    {
                        if ((x * x + y * y + z * z) <= radiusSq)
                        {
                            var verticalDistance = Math.Abs(y); // Priority 1: Vertical distance (Y offset)
                            var horizontalDistanceSq = x * x + z * z; // Priority 2: Squared horizontal distance

                            sphereOffsets.Add((x, y, z, verticalDistance, horizontalDistanceSq));
                        }
                    }
                }
            }

            // Sort by priority: 1) vertical distance, 2) Euclidean squared horizontal distance
            offsets = sphereOffsets
                .OrderBy(o => o.verticalDistance)
                .ThenBy(o => o.horizontalDistanceSq)
                .Select(o => (o.dx, o.dy, o.dz))
                .ToArray();
        }

        /// <summary>
        /// The index must lie in [0, Count).
        /// </summary>
        public (int, int, int) GetOffset(int index) => offsets[index];
    }
}
