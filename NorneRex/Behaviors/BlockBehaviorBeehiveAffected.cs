/*
 * Gives crops, flowers and farmland a hover text about nearby beehives, and keeps the mod's plant
 * position registry in step with where plants are placed and removed. GetPlacedBlockInfo sorts the
 * block into a kind, asks CountNearbyBeehives how many hives cover the spot, and reads a
 * per-position boost effectiveness from the same registry.
 */
using NorneRex.Utilities;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace NorneRex.Behaviors
{
    public class BlockBehaviorBeehiveAffected : BlockBehavior
    {
        public BlockBehaviorBeehiveAffected(Block block) : base(block)
        {
        }
        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            bool isCrop = PlantRecognitionUtilities.IsCrop(block);
            bool isFlower = PlantRecognitionUtilities.IsFlower(block, world.BlockAccessor, pos);
            bool isFarmland = block is BlockFarmland;

            // Blocks that are none of the three kinds keep the default info text.
            if (!isFarmland && !isCrop && !isFlower) return base.GetPlacedBlockInfo(world, pos, forPlayer);

            var config = Config.Instance;

            var registry = world.Api.GetThisModSystem()?.PlantPositionRegistry;
            if (registry == null) return "";

            int nearbyHiveCount = CountNearbyBeehives(world, pos);

            // With no hive in range the default text is shown. CountNearbyBeehives also returns 0
            // when the mod system or registry is unavailable.
            if (nearbyHiveCount <= 0) return base.GetPlacedBlockInfo(world, pos, forPlayer);

            float effectiveness = registry.GetBeehiveBoostEffectiveness(pos);
            // Farmland shows the scaled bonus: GrowthSpeedBonus 0.2 with effectiveness 0.5 gives
            // "+10% growth speed". Plants instead name the kind they count as.
            var affectSuffix = isFarmland ? $" (+{config.GrowthSpeedBonus * effectiveness * 100:N0}% growth speed)" : $" as a {(isFlower ? "flower" : "")}{(isCrop ? "crop" : "")}";
            return $"In range of {nearbyHiveCount} beehive{(nearbyHiveCount == 1 ? "" : "s")}{affectSuffix}";
        }
        public override void OnBlockPlaced(IWorldAccessor world, BlockPos pos, ref EnumHandling handling)
        {
            // Register plant position on server when block is placed
            if (world.Side.IsServer() && PlantRecognitionUtilities.IsPlant(block, world.BlockAccessor, pos))
            {
                // Plants are registered only on the server, while the removal below runs on
                // whichever side calls it.
                world.Api.GetThisModSystem()?.PlantPositionRegistry?.AddPlantPosition(pos, block);
            }
            base.OnBlockPlaced(world, pos, ref handling);
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos, ref EnumHandling handling)
        {
            // Clean up plant position from registry when block is removed
            if (PlantRecognitionUtilities.IsPlant(block, world.BlockAccessor, pos))
            {
                world.Api.GetThisModSystem()?.PlantPositionRegistry?.RemovePlantPosition(pos, block);
            }
            base.OnBlockRemoved(world, pos, ref handling);
        }

        public static int CountNearbyBeehives(IWorldAccessor world, BlockPos pos)
        {
            return world.Api.GetThisModSystem()?.PlantPositionRegistry?.CountBeehivesInRadius(pos, Config.Instance.BeehiveRadius) ?? 0;
        }
    }
}
