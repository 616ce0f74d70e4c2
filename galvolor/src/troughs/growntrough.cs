/*
 * Handles the fully grown trough block. Using a knife on it harvests it and turns it back into a
 * spored trough, carrying the soil and spore data across the swap. The harvest reads state from
 * the growntroughBE at the position and gives three mushroom blocks, plus one spore item at a 10%
 * chance. It then sets the spored block and, after a 30 ms callback, copies the saved values into
 * the new sporetrough and restarts its growth clock. OnBlockPlaced assigns a spore type, parsed
 * from the block code, when the entity at the position is a sporetrough.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;

namespace galvolor.src.troughs
{
    public class growntrough : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            ItemStack usedStack = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack;
            // Any held item other than a knife, or an empty hand, falls through to the default
            // block interaction.
            if (usedStack == null || usedStack.Collectible?.Tool != EnumTool.Knife)
                return base.OnBlockInteractStart(world, byPlayer, blockSel);

            var pos = blockSel.Position;
            var be = world.BlockAccessor.GetBlockEntity(pos) as growntroughBE;
            // Returning true marks the interaction as handled, so a trough with no recorded spore
            // does nothing instead of running the default behaviour.
            if (be == null || string.IsNullOrEmpty(be.sporeType))
                return true;

            var sporeType = be.sporeType;
            world.Logger.Notification($"Spore type: {sporeType}");


            var block = world.BlockAccessor.GetBlock(pos);
            // The facing is the last dash-separated part of the code path, e.g.
            // "mwalltroughx-west" gives "west". A path with no dash falls back to north.
            var parts = block.Code.Path.Split('-');
            string facing = parts.Length > 1 ? parts[^1] : "north"; // Default fallback

            bool isWallTrough = block.Code.Path.StartsWith("mwalltrough");
            string baseName = isWallTrough ? "mwalltrough" : "mtrough";
            // Wall troughs yield the mushroom variant with a "-north" suffix, and floor troughs
            // the one without. Both are looked up in the base game domain, and a spore type with
            // no matching block yields nothing.
            string mushroomPath = isWallTrough ? $"mushroom-{sporeType}-normal-north" : $"mushroom-{sporeType}-normal";

            var mushroomBlock = world.GetBlock(new AssetLocation("game", mushroomPath));
            if (mushroomBlock == null)
                return true;

            var stack = new ItemStack(mushroomBlock, 3);
            // If the inventory cannot take the whole stack, the stack drops at the player's
            // position instead.
            if (!byPlayer.InventoryManager.TryGiveItemstack(stack))
            {
                world.SpawnItemEntity(stack, byPlayer.Entity.Pos.XYZ);
            }
            
            // 10% chance to give spores
            if (world.Rand.NextDouble() < 0.1)
            {
                string sporeCode = $"galvolor:mushroomspores-{sporeType}";
                var sporeItem = world.GetItem(new AssetLocation(sporeCode));
                if (sporeItem != null)
                {
                    var sporeStack = new ItemStack(sporeItem, 1);
                    if (!byPlayer.InventoryManager.TryGiveItemstack(sporeStack))
                    {
                        world.SpawnItemEntity(sporeStack, byPlayer.Entity.Pos.XYZ);
                    }
                }
            }
            // Replace with spored trough
            string sporedCode = $"galvolor:{baseName}spored-{facing}";

            // For example, a floor trough facing east becomes galvolor:mtroughspored-east. If that
            // block is missing, the grown trough stays as it is, although the mushrooms were
            // already given.
            var sporedBlock = world.GetBlock(new AssetLocation(sporedCode));
            if (sporedBlock == null)
                return true;
            // Save data
            var currentBE = world.BlockAccessor.GetBlockEntity(pos);

            // The values are captured before SetBlock because replacing the block replaces its
            // block entity, and the callback runs after that.
            string savedSoil = null;
            string savedSoilFinal = null;
            int savedDays = -1;
            string savedSpore = null;

            if (currentBE is growntroughBE oldBE)
            {
                savedSoil = oldBE.soilType;
                savedSoilFinal = oldBE.soilTypeFinal;
                savedDays = oldBE.growthDays;
                savedSpore = oldBE.sporeType;
            }

            world.BlockAccessor.SetBlock(sporedBlock.BlockId, pos);
            world.BlockAccessor.MarkBlockDirty(pos);
            
            // The copy is deferred 30 ms so the sporetrough created by SetBlock is present. If the
            // entity there is not a sporetrough, nothing is restored.
            world.RegisterCallback(_ =>
            {
                var newBE = world.BlockAccessor.GetBlockEntity(pos) as sporetrough;
                if (newBE != null)
                {
                    newBE.soilType = savedSoil;
                    newBE.soilTypeFinal = savedSoilFinal;
                    newBE.growthDays = savedDays;
                    newBE.sporeType = savedSpore;
                    // Growth restarts from the current day, e.g. harvested on day 40.5 with 7
                    // saved days, the trough is ready on day 47.5.
                    newBE.growthStartDay = world.Calendar.TotalDays;
                    newBE.growthFinalDay = newBE.growthStartDay + savedDays;
                    newBE.MarkDirty();
                }
            }, 30);

            return true;
        }
        public override void OnBlockPlaced(IWorldAccessor world, BlockPos pos, ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(world, pos, byItemStack);

            //Figure out spore type based on block path "mtrough<name>-<side>"
            string sporeName = Code.Path.Split('-')[0].Replace("mtrough","").Replace("mwalltrough","");

            // The spore name is the first dash-separated part of this block's own code with the
            // trough prefixes removed, e.g. "mtroughx-north" gives "x". AssignSpore ignores it if
            // a spore is already set.
            if (world.BlockAccessor.GetBlockEntity(pos) is sporetrough be && !string.IsNullOrEmpty(sporeName))
            {
                be.AssignSpore(sporeName);
            }
        }
    }
}
