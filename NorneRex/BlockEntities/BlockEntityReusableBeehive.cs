/*
 * Simulates a beehive over game time: its bee population, honey filling of empty frames and
 * drawing down of feed frames. This is driven by plant counts from the mod's plant position
 * registry and by whether a neighbouring room counts as a greenhouse. Initialize registers the
 * hive and starts a 5-second game tick and a faster particle tick. Each game tick refreshes
 * greenhouse status and the cached info text on both sides, and the server then reads plant counts
 * and advances the simulation in bounded slices. Frame kinds in the eight slots are told apart by
 * block code path, and state persists and syncs through the tree attribute methods.
 */
using NorneRex.Helpers;
using NorneRex.Particles;
using NorneRex.Registry;
using NorneRex.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace NorneRex.BlockEntities
{
    public class BlockEntityReusableBeehive : BlockEntityContainer
    {
        /// <summary>
        /// A stack attribute holds how much feed is left in a filled feed frame, from 0 up to
        /// feed_full_amount. At or below feed_empty_threshold the frame counts as used up and is
        /// swapped for an empty frame.
        /// </summary>
        private const string feed_remaining_attribute = "feedRemaining";
        private const double feed_full_amount = 1;
        private const double feed_empty_threshold = 0.0001;

        private readonly InventoryGeneric inventory;
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "beehive";
        // These are the original unbuffed values
        public int? FlowersAround { get; internal set; }
        /// <summary>
        /// Null means no count has arrived yet. The lifted nullable addition in the event handlers
        /// leaves a null count null.
        /// </summary>
        public int? CropsAround { get; internal set; }
        /// <summary>
        /// Fractional. UpdateBeePopulation keeps it between 0 and the configured maximum, and it is
        /// truncated to int only for particles.
        /// </summary>
        public double BeePopulation { get; internal set; }
        public double HoneyProgress { get; internal set; }//Goes from 0 to 1 for each frame and resets between them
        /// <summary>
        /// Reads 0 once the particle manager has been cleared on removal or unload.
        /// </summary>
        public int ActiveBeeParticleGroupsCount => particlesManager?.ActiveBeesCount ?? 0;

        /// <summary>
        /// Filled only by FromTreeAttributes from the value the server saves. The live timer stays
        /// inside the particle manager.
        /// </summary>
        public float TimeSinceLastSpawn { get; private set; }

        private bool isOpen;
        private readonly StringBuilder infoStringBuilder = new StringBuilder();
        /// <summary>
        /// Calendar hour up to which the simulation has been applied. The server advances it in
        /// slices inside UpdateBeePopulationAndHoney, and it is saved so elapsed hours are caught
        /// up after a reload.
        /// </summary>
        private double lastUpdateTotalHours;
        private HiveParticlesManager? particlesManager;
        /// <summary>
        /// Set once the registry reports a completed scan. It is saved, and Initialize reads it to
        /// decide whether to subscribe to plant events.
        /// </summary>
        private bool wasFullyScanned;
        public bool WasFullyScanned => wasFullyScanned;

        /// <summary>
        /// The six face neighbours of the hive, filled in Initialize. The hive counts as being in a
        /// greenhouse if any of them lies in a qualifying room.
        /// </summary>
        private readonly List<BlockPos> positionsToCheckGreenhouse = new List<BlockPos>();
        /// <summary>
        /// Registry scan fractions. The server sets them each tick, and the client gets them only
        /// through the tree attributes.
        /// </summary>
        private float? scanningProgress;
        private float? rescanningProgress;

        private RoomRegistry? roomRegistry;
        private bool isInGreenhouse;
        public BlockEntityReusableBeehive()
        {
            // Eight slots, each holding an empty, honey-filled or feed-filled frame.
            inventory = new InventoryGeneric(8, null, null);
        }

        public bool IsOpen
        {
            get => isOpen;
            set
            {
                // Only a real change marks the block dirty. The Api check lets FromTreeAttributes
                // set the value when no world is attached yet.
                if (isOpen == value) return;
                isOpen = value;
                if (Api?.World != null)
                {
                    Api.World.BlockAccessor.MarkBlockDirty(Pos);
                }
            }
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            roomRegistry = Api.ModLoader.GetModSystem<RoomRegistry>();
            positionsToCheckGreenhouse.Clear();
            positionsToCheckGreenhouse.AddRange(
            [
                Pos.UpCopy(),
                Pos.DownCopy(),
                Pos.NorthCopy(),
                Pos.EastCopy(),
                Pos.WestCopy(),
                Pos.SouthCopy(),
            ]);

            // Zero means the hive has never been updated, so the clock starts now. Otherwise the
            // first tick would simulate every hour since the calendar began.
            if (lastUpdateTotalHours == 0)
            {
                lastUpdateTotalHours = api.World.Calendar.TotalHours;
            }

            // Facing defaults to north when the block has no side variant, and it is handed to the
            // particle manager.
            var side = "north";
            var block = api.World.BlockAccessor.GetBlock(Pos);
            if (block?.Variant?.ContainsKey("side") == true)
            {
                side = block.Variant["side"];
            }
            // The ??= keeps an existing manager if Initialize runs again.
            particlesManager ??= new HiveParticlesManager(api, Pos, side);

            var system = Api.GetThisModSystem();
            // Without the mod system the method returns before the hive is registered or any tick
            // listener is added, so the hive never ticks.
            if (system == null)
            {
                api.Logger.Warning("NorneRexModSystem modsystem still not loaded!");
                return;
            }
            system.PlantPositionRegistry.RegisterBeehive(Pos, Config.Instance.BeehiveRadius);

            // Start the update timer
            RegisterGameTickListener(OnGameTick, 5000);
            int particleTickInterval = 20;
            if (api.Side == EnumAppSide.Server)
            {
                // Server particle ticks are spaced out by the manager's factor; for example, a
                // factor of 5 gives one tick every 100 ms.
                particleTickInterval *= HiveParticlesManager.SERVER_TICK_FREQUENCY_DECREASE;
            }
            RegisterGameTickListener(OnParticleTick, particleTickInterval);

            // Subscribe to crop/flower events
            if (wasFullyScanned && api.Side.IsServer())
            {
                // Subscribed only on the server and only when a saved completed scan exists. The
                // handlers then shift the counts by each event's delta.
                system.PlantPositionRegistry.CropEvent += OnCropEvent;
                system.PlantPositionRegistry.FlowerEvent += OnFlowerEvent;
            }
        }

        private void OnCropEvent(BlockPos pos, int delta)
        {
            // Only events inside the hive's spherical radius count. A positive or negative delta
            // shifts the total, and MarkDirty(true) pushes the change to clients. The flower
            // handler below works the same way.
            if (PlantPositionRegistry.IsWithinSphericalRadius(Pos, StructVec3i.FromBlockPos(pos), Config.Instance.BeehiveRadius))
            {
                CropsAround += delta;
                MarkDirty(true);
            }
        }

        private void OnFlowerEvent(BlockPos pos, int delta)
        {
            if (PlantPositionRegistry.IsWithinSphericalRadius(Pos, StructVec3i.FromBlockPos(pos), Config.Instance.BeehiveRadius))
            {
                FlowersAround += delta;
                MarkDirty(true);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // Appends the text cached by UpdateStatsText on the last game tick instead of building
            // it on every query.
            dsc.Append(infoStringBuilder);
        }

        public float GetScanningProgress()
        {
            return scanningProgress ?? 0f;
        }
        public float GetRescanningProgress()
        {
            return rescanningProgress ?? 0f;
        }

        private void OnGameTick(float dt)
        {
            var watch = Stopwatch.StartNew();

            // Greenhouse status is refreshed first, so the stats built for the text below already
            // reflect it.
            UpdateGreenhouseStatus();
            UpdateStatsText();

            if (Api.Side == EnumAppSide.Client)
            {
                watch.Stop();
                return; // Only run authoritative logic on server
            }
            UpdateFlowersAndCrops();
            UpdateBeePopulationAndHoney();

            watch.Stop();
            // Any tick taking more than 0.2 s is logged as a warning.
            if (watch.Elapsed.TotalSeconds > 0.2)
            {
                Api.GetThisModSystem()?.Mod?.Logger.Warning($"{nameof(BlockEntityReusableBeehive)} {nameof(OnGameTick)} took {watch.Elapsed.TotalSeconds:F2}s");
            }
        }

        private void UpdateStatsText()
        {
            var stats = CalculateStats();

            infoStringBuilder.Clear();
            BeehiveInfoStringBuilder.BuildBeehiveInfo(infoStringBuilder, stats, this);
        }

        private void OnParticleTick(float dt)
        {
            var watch = Stopwatch.StartNew();
            // The bee count is truncated to an int for the particle manager. Only the server
            // supplies plant targets; the client passes null.
            particlesManager?.Update(dt, (int)BeePopulation, Api.Side.IsServer() ? GetNearbyPlantPositions() : null);
            watch.Stop();
            if (watch.Elapsed.TotalSeconds > 0.2)
            {
                Api.GetThisModSystem()?.Mod?.Logger.Warning($"{nameof(BlockEntityReusableBeehive)} {nameof(OnParticleTick)} took {watch.Elapsed.TotalSeconds:F2}s");
            }
        }

        private void UpdateFlowersAndCrops()
        {
            int radius = Config.Instance.BeehiveRadius;

            // A missing mod system returns early and leaves the previous counts and progress
            // untouched.
            var system = Api.GetThisModSystem();
            if (system == null) return;

            // Get counts from registry
            var (flowerCount, cropCount, scanningProgress, rescanProgress) = system.PlantPositionRegistry.GetPlantCountsNearPosition(Pos, radius);

            if (Api.Side.IsServer())
            {
                // Update progress tracking on the server
                this.scanningProgress = scanningProgress;
                this.rescanningProgress = rescanProgress;
            }

            if ((!wasFullyScanned || !wasFullyScanned /* Disabled updating when fully scanned initially to stabilize count in case chunks get unloaded before all blocks scanned*/ || scanningProgress >= 1f))
            {
                // Counts are overwritten from the registry while the hive has not been fully
                // scanned, and whenever the reported scan fraction is at least 1.
                FlowersAround = flowerCount;
                CropsAround = cropCount;
            }

            // Mark as fully scanned when scanning hits 100%
            if (scanningProgress == 1f)
            {
                // Completion requires the fraction to equal exactly 1.
                wasFullyScanned = true;

                // Unsubscribe from updates since we are complete
                Api.GetThisModSystem().PlantPositionRegistry.CropEvent -= OnCropEvent;
                Api.GetThisModSystem().PlantPositionRegistry.FlowerEvent -= OnFlowerEvent;
            }
        }
        private void UpdateBeePopulationAndHoney()
        {
            var totalHours = Api.World.Calendar.TotalHours;
            var hoursElapsed = totalHours - lastUpdateTotalHours;
            // If the clock has not moved, or has gone backwards, the update is skipped entirely.
            if (hoursElapsed <= 0)
            {
                return;
            }

            var hoursPerDay = Api.World.Calendar.HoursPerDay;
            var daysElapsed = hoursElapsed / hoursPerDay;

            //In order to avoid rounding down too much, calculate daily net change in chunks by day, and latch the beehive stats using hours
            var maxIntervalDays = 0.3;
            // Time is applied in slices of at most 0.3 days. With 24 hours per day and 20 hours
            // elapsed, the loop runs slices of 7.2, 7.2 and 5.6 hours, which is 0.3, 0.3 and about
            // 0.233 days.
            var maxIntervalHours = maxIntervalDays * hoursPerDay;

            while (lastUpdateTotalHours < totalHours)
            {
                if (lastUpdateTotalHours + maxIntervalHours < totalHours)
                {
                    lastUpdateTotalHours += maxIntervalHours;
                    daysElapsed = maxIntervalDays;
                }
                else
                {
                    daysElapsed = (totalHours - lastUpdateTotalHours) / hoursPerDay;
                    lastUpdateTotalHours = totalHours;
                }
                // Stats are computed at the end date of the current slice, in days, so each slice
                // uses its own date.
                var totalDaysDate = lastUpdateTotalHours / hoursPerDay;
                var stats = CalculateStats(totalDaysDate);
                // Population changes first. Honey and feed in the same slice reuse stats computed
                // before the change, but the feed step's population check sees the new value.
                UpdateBeePopulation(daysElapsed, stats);
                UpdateHoneyProduction(daysElapsed, stats);
                UpdateFeedConsumption(daysElapsed, stats);
            }

            // Update state
            MarkDirty();
        }

        private void UpdateBeePopulation(double daysElapsed, BeehiveStats stats)
        {
            // An empty hive stays empty: population cannot grow back from zero here, and any
            // negative value is reset to 0.
            if (BeePopulation <= 0)
            {
                BeePopulation = 0;
                return;
            }

            var config = Config.Instance;
            double populationChange = stats.DailyNetPopulationChange * daysElapsed;
            double newBeePopulation = BeePopulation + populationChange;

            // For example, 100 bees with a net change of 50 per day over 0.3 days gives 115, which
            // is then clamped to the range 0 to MaxBeePopulation.
            BeePopulation = Math.Clamp(newBeePopulation, 0, config.MaxBeePopulation);
        }

        private BeehiveStats CalculateStats(double? totalDaysDate = null)
        {
            // UpdateStatsText calls this without a date, while the simulation loop passes each
            // slice's end date.
            return BeehiveStats.Create(this, isInGreenhouse, totalDaysDate);
        }

        private void UpdateGreenhouseStatus()
        {
            if (roomRegistry != null)
                isInGreenhouse = GetGreenhouseStatus(positionsToCheckGreenhouse, roomRegistry);
        }
        private static bool GetGreenhouseStatus(IEnumerable<BlockPos> positionsToCheckGreenhouse, RoomRegistry roomRegistry)
        {
            bool isInGreenhouse = false;
            foreach (var position in positionsToCheckGreenhouse)
            {
                var room = roomRegistry?.GetRoomForPosition(position);
                // A room qualifies when it has more skylight than non-skylight and no exits. The
                // loop stops at the first qualifying neighbour, so the result is true if any
                // neighbour qualifies and false for an empty list.
                isInGreenhouse = room != null && ((room.SkylightCount > room.NonSkylightCount && room.ExitCount == 0));
                if (isInGreenhouse) break;
            }

            return isInGreenhouse;
        }

        private void UpdateHoneyProduction(double daysElapsed, BeehiveStats stats)
        {
            // With no empty frame, nothing is produced and the stored progress is left unchanged.
            int emptyFrameSlot = GetFirstEmptyFrameSlot();
            if (emptyFrameSlot < 0)
            {
                // No empty frames to fill, don't produce honey
                return;
            }

            if (stats.FramesPerDay <= 0)
            {
                return;
            }

            // Accumulate honey progress
            HoneyProgress += stats.FramesPerDay * daysElapsed;

            // Fill frames as they complete
            while (HoneyProgress >= 1.0 && emptyFrameSlot >= 0)
            {
                // Example: progress 0.9 plus 0.5 frames per day over 0.3 days gives 1.05, so one
                // frame is filled and 0.05 carries over. Progress above 2 fills several frames in
                // one slice.
                FillFrame(emptyFrameSlot);
                HoneyProgress -= 1.0;

                // Find next empty slot
                emptyFrameSlot = GetFirstEmptyFrameSlot();
            }

            // Clamp partial progress when there are no more empty frames
            if (emptyFrameSlot < 0)
            {
                // Leftover progress is dropped once every frame is full, so a newly emptied frame
                // starts from 0 instead of filling at once.
                HoneyProgress = 0;
            }
        }

        private void UpdateFeedConsumption(double daysElapsed, BeehiveStats stats)
        {
            // No feed is used when there are no bees or when the stats report no consumption.
            if (stats.FeedConsumedPerDay <= 0 || BeePopulation <= 0)
            {
                return;
            }

            double feedToConsume = stats.FeedConsumedPerDay * daysElapsed;
            if (feedToConsume <= 0)
            {
                return;
            }

            // Feed is drawn from the lowest slot first and spills into later feed frames. Example:
            // with 0.3 to consume, a first frame at 0.2 is emptied and replaced, and the next
            // frame drops from 1 to 0.9.
            for (int i = 0; i < Inventory.Count && feedToConsume > 0; i++)
            {
                if (Inventory[i].Empty) continue;
                var stack = Inventory[i].Itemstack;
                if (!IsFilledFeedFrame(stack)) continue;

                double remaining = GetFeedRemaining(stack);
                // A frame already at the threshold is swapped for an empty frame without taking
                // anything from it.
                if (remaining <= feed_empty_threshold)
                {
                    ReplaceWithEmptyFrame(i);
                    continue;
                }

                double consumed = Math.Min(remaining, feedToConsume);
                remaining -= consumed;
                feedToConsume -= consumed;

                if (remaining <= feed_empty_threshold)
                {
                    ReplaceWithEmptyFrame(i);
                }
                else
                {
                    SetFeedRemaining(stack, remaining);
                }
                Inventory[i].MarkDirty();
            }
        }

        private static bool IsFilledFeedFrame(ItemStack stack)
        {
            // Matches only this exact code path; the asset domain is ignored.
            return stack?.Block?.Code?.Path == "beehiveframe-filled-feed";
        }

        private static double GetFeedRemaining(ItemStack stack)
        {
            // A feed frame with no stored value counts as full, and any stored value is clamped to
            // between 0 and 1.
            if (stack.Attributes == null)
                return feed_full_amount;
            if (!stack.Attributes.HasAttribute(feed_remaining_attribute))
                return feed_full_amount;
            return Math.Clamp(stack.Attributes.GetDouble(feed_remaining_attribute, 0), 0, feed_full_amount);
        }

        /// <summary>
        /// Returns true if a filled feed frame is found and hands the feed remaining amount out.
        /// </summary>
        public bool TryGetCurrentFeedStatus(out double remaining)
        {
            remaining = 0;

            // Reports the first feed frame in slot order, which is the one UpdateFeedConsumption
            // drains first. The result stays 0 when no feed frame is found.
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (Inventory[i].Empty) continue;
                var stack = Inventory[i].Itemstack;
                if (IsFilledFeedFrame(stack))
                {
                    remaining = GetFeedRemaining(stack);
                    return true;
                }
            }

            return false;
        }

        private static void SetFeedRemaining(ItemStack stack, double remaining)
        {
            stack.Attributes.SetDouble(feed_remaining_attribute, Math.Clamp(remaining, 0, feed_full_amount));
        }

        private void ReplaceWithEmptyFrame(int slotIndex)
        {
            var emptyFrameBlock = Api.World.GetBlock(new AssetLocation("nornerex:beehiveframe-empty"));
            // If the empty frame block cannot be resolved, the used frame stays in the slot.
            if (emptyFrameBlock == null) return;
            Inventory[slotIndex].Itemstack = new ItemStack(emptyFrameBlock, 1);
            Inventory[slotIndex].MarkDirty();
        }

        public int GetFirstEmptyFrameSlot()
        {
            // Exact path match, domain ignored. Returns -1 when no empty frame is present.
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (!Inventory[i].Empty)
                {
                    var stack = Inventory[i].Itemstack;
                    if (stack?.Block?.Code?.Path == "beehiveframe-empty")
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private void FillFrame(int slotIndex)
        {
            // Out-of-range indexes and slots not holding an empty frame are ignored. The slot then
            // gets a fresh stack of size 1.
            if (slotIndex < 0 || slotIndex >= Inventory.Count) return;

            var stack = Inventory[slotIndex].Itemstack;
            if (stack?.Block?.Code?.Path != "beehiveframe-empty") return;

            // Get filled frame block
            var filledFrameBlock = Api.World.GetBlock(new AssetLocation("nornerex:beehiveframe-filled"));
            if (filledFrameBlock == null) return;

            // Replace with filled frame
            var filledStack = new ItemStack(filledFrameBlock, 1);
            Inventory[slotIndex].Itemstack = filledStack;
            Inventory[slotIndex].MarkDirty();
        }

        public int CountFilledFrames()
        {
            int count = 0;
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (!Inventory[i].Empty)
                {
                    var stack = Inventory[i].Itemstack;
                    // Prefix match, so feed frames, whose path starts the same way, count as
                    // filled too.
                    if (stack?.Block?.Code?.Path?.StartsWith("beehiveframe-filled") == true)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public int CountEmptyFrames()
        {
            int count = 0;
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (!Inventory[i].Empty)
                {
                    var stack = Inventory[i].Itemstack;
                    if (stack?.Block?.Code?.Path == "beehiveframe-empty")
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public int CountTotalFrames()
        {
            int count = 0;
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (!Inventory[i].Empty)
                {
                    var stack = Inventory[i].Itemstack;
                    // The prefix covers empty, honey-filled and feed-filled frames.
                    if (stack?.Block?.Code?.Path?.StartsWith("beehiveframe") == true)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        private Vector3[] GetNearbyPlantPositions()
        {
            var radius = Config.Instance.BeehiveRadius;
            var positions = new List<Vector3>();

            // Calculate for current radius
            var halfBlockOffset = new Vector3(0.5f, 0.5f, 0.5f);

            var modSystem = Api.GetThisModSystem();
            // Returns an empty array when the mod system is missing.
            if (modSystem == null) return [];

            var (flowerPositions, cropPositions, _, _) = modSystem.PlantPositionRegistry.GetPlantsNearPosition(Pos, radius);
            foreach (var plant in flowerPositions.Concat(cropPositions))
            {
                // Positions are relative to the hive, with half a block added to aim at block
                // centres. A plant at (105, 64, 98) from a hive at (100, 64, 100) gives (5.5, 0.5,
                // -1.5).
                float relativeX = plant.X - Pos.X + halfBlockOffset.X;
                float relativeY = plant.Y - Pos.Y + halfBlockOffset.Y;
                float relativeZ = plant.Z - Pos.Z + halfBlockOffset.Z;
                positions.Add(new Vector3(relativeX, relativeY, relativeZ));
            }
            return [.. positions];
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetBool("isOpen", IsOpen);
            tree.SetDouble("beePopulation", BeePopulation);
            tree.SetDouble("honeyProgress", HoneyProgress);
            tree.SetDouble("lastUpdateTotalHours", lastUpdateTotalHours);
            tree.SetBool("wasFullyScanned", wasFullyScanned);
            // Counts are written only when known. On load, an absent key leaves the current value
            // untouched.
            if (FlowersAround is int flowersAround)
            {
                tree.SetInt("flowersAround", flowersAround);
            }
            if (CropsAround is int cropsAround)
            {
                tree.SetInt("cropsAround", cropsAround);
            }
            // Only the server writes the particle spawn timer; FromTreeAttributes stores it in
            // TimeSinceLastSpawn.
            if (Api.Side.IsServer() && particlesManager is not null)
            {
                tree.SetFloat("TimeSinceLastSpawn", particlesManager.TimeSinceLastSpawn);
            }

            // Sync scanning progress from server to client
            if (scanningProgress.HasValue)
            {
                tree.SetFloat("scanningProgress", scanningProgress.Value);
            }
            if (rescanningProgress.HasValue)
            {
                tree.SetFloat("rescanningProgress", rescanningProgress.Value);
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            IsOpen = tree.GetBool("isOpen", false);
            BeePopulation = tree.GetDouble("beePopulation", 0);
            HoneyProgress = tree.GetDouble("honeyProgress", 0);
            lastUpdateTotalHours = tree.GetDouble("lastUpdateTotalHours", 0);
            wasFullyScanned = tree.GetBool("wasFullyScanned", false);

            if (tree.HasAttribute("flowersAround"))
            {
                FlowersAround = tree.GetInt("flowersAround", 0);
            }
            if (tree.HasAttribute("cropsAround"))
            {
                CropsAround = tree.GetInt("cropsAround", 0);
            }
            // Defaults to 0 when the saved data has no value.
            TimeSinceLastSpawn = tree.GetFloat("TimeSinceLastSpawn", 0);

            // Read scanning progress from server
            if (tree.HasAttribute("scanningProgress"))
            {
                scanningProgress = tree.GetFloat("scanningProgress", 0);
            }
            if (tree.HasAttribute("rescanningProgress"))
            {
                rescanningProgress = tree.GetFloat("rescanningProgress", 0);
            }
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();

            // Unregister the beehive so scanning stops
            Api.GetThisModSystem()?.PlantPositionRegistry?.UnregisterBeehive(Pos);
            // Handlers are detached on both removal and unload, so the registry stops calling into
            // this entity.
            if (Api.GetThisModSystem()?.PlantPositionRegistry is { } registry)
            {
                registry.CropEvent -= OnCropEvent;
                registry.FlowerEvent -= OnFlowerEvent;
            }

            // Clean up particles manager
            particlesManager?.Clear();
            // With the manager set to null, the null-conditional call skips any later particle
            // tick.
            particlesManager = null;
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            // Unregister the beehive so scanning stops
            Api.GetThisModSystem()?.PlantPositionRegistry?.UnregisterBeehive(Pos);
            if (Api.GetThisModSystem()?.PlantPositionRegistry is { } registry)
            {
                registry.CropEvent -= OnCropEvent;
                registry.FlowerEvent -= OnFlowerEvent;
            }

            // Clean up particles manager
            particlesManager?.Clear();
            // Same cleanup as OnBlockRemoved. Initialize creates a new manager through ??= if the
            // entity is set up again.
            particlesManager = null;
        }
    }
}
