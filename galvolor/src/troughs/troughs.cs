/*
 * Moves trough blocks through stages when a player right-clicks them. An empty ground or wall
 * trough takes one of four soil blocks and becomes a dirt trough, and a dirt trough takes a spore
 * item allowed for its kind and becomes a spored trough. Each step builds the new block code from
 * the trough kind and the old code's facing, swaps the block, takes one item from the active
 * hotbar slot and hands stored data to the new block entity. Soil and growth days move from the
 * dirttrough entity to the sporetrough entity in a delayed callback.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using galvolor.src.mushroomspores;

namespace galvolor.src.troughs
{
    internal class troughs : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            Block block = world.BlockAccessor.GetBlock(blockSel.Position);
            ItemStack stack = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack;
            // ADD SOIL TO EMPTY TROUGH
            if (block != null && (block.Code?.ToString()?.StartsWith("galvolor:mtroughempty-") == true || block?.Code?.ToString()?.StartsWith("galvolor:mwalltroughempty-") == true))
            {
                // Only these four soil paths are accepted, compared by path alone, so any domain
                // prefix on the held block is ignored.
                if (stack?.Block?.Code?.Path == "soil-medium-none" || stack?.Block?.Code?.Path == "soil-low-none" || stack?.Block?.Code?.Path == "soil-compost-none" || stack?.Block?.Code?.Path == "soil-high-none")
                {
                    BlockPos pos = blockSel.Position;
                    // The facing is the last dash-separated part of the path, e.g.
                    // "mtroughempty-east" splits into ["mtroughempty", "east"] and gives "east".
                    string facing = block?.Code?.Path?.Split('-')?[block.Code.Path.Split('-').Length - 1] ?? "north";
                    string trough;
                    // A "mwalltrough…" path never starts with "mtrough", so this single check is
                    // enough to tell the two trough kinds apart.
                    if (block.Code.Path.StartsWith("mwalltrough"))
                    {
                        trough = "mwalltrough";
                    }
                    else
                    {
                        trough = "mtrough";
                    }
                    string blockCode = "galvolor:" + trough + "dirt-" + facing;
                    Block newBlock = world.GetBlock(new AssetLocation(blockCode));
                    if (newBlock != null)
                    {
                        // The soil path is read before the slot gives up its item, so it still
                        // names the soil that was used.
                        string soil = stack?.Block?.Code?.Path;
                        world.BlockAccessor.SetBlock(newBlock.BlockId, blockSel.Position);
                        // consume soil item
                        byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(1);
                        byPlayer.InventoryManager.ActiveHotbarSlot.MarkDirty();
                        // store soil type
                        world.BlockAccessor.MarkBlockDirty(pos);
                        // The entity is fetched after SetBlock, so it is the one belonging to the
                        // new dirt block; if that block has no dirttrough entity, the soil type is
                        // simply not recorded.
                        dirttrough dt = world.BlockAccessor.GetBlockEntity(pos) as dirttrough;
                        if (dt != null)
                        {
                            dt.SetSoil(soil);
                        }
                        return true;
                    }
                }
            }
            // ADD SPORE TO SPORELESS SOIL
            if (block != null && (block.Code?.ToString()?.StartsWith("galvolor:mtroughdirt-") == true || block?.Code?.ToString()?.StartsWith("galvolor:mwalltroughdirt") == true))
            {
                // Spore items are matched with their domain, so only galvolor spores pass.
                if (stack?.Item?.Code?.ToString()?.StartsWith("galvolor:mushroomspores-") == true)
                {
                    BlockPos pos = blockSel.Position;
                    string facing = block?.Code?.Path?.Split('-')?[block.Code.Path.Split('-').Length - 1] ?? "north";
                    string trough;
                    if (block.Code.Path.StartsWith("mwalltrough"))
                    {
                        trough = "mwalltrough";
                    }
                    else
                    {
                        trough = "mtrough";
                    }
                    string sporeItem = stack.Item.Code.Path;
                    // The path has no domain, e.g. "mushroomspores-shiitake" gives "shiitake",
                    // which is then looked up in the two spore sets.
                    string sporeType = sporeItem.Substring("mushroomspores-".Length);
                    bool isWallTrough = block.Code.Path.StartsWith("mwalltrough");
                    bool isGroundTrough = block.Code.Path.StartsWith("mtrough");
                    // A spore that does not suit this trough kind still returns true, so the click
                    // is used up with no block change and no item taken.
                    if (!((isWallTrough && WallTroughSpores.Contains(sporeType)) || (isGroundTrough && GroundTroughSpores.Contains(sporeType))))
                    {
                        return true;
                    }
                    // Store soil and days here before replacing the block!
                    string savedSoil = null;
                    string savedSoilFinal = null;
                    // If no dirttrough entity is found, soil stays null and days stay -1, and
                    // those values are still written to the new entity.
                    int savedDays = -1;
                    dirttrough dt = world.BlockAccessor.GetBlockEntity(pos) as dirttrough;
                    if (dt != null)
                    {
                        savedSoil = dt.soilType;
                        savedSoilFinal = dt.soilTypeFinal;
                        savedDays = dt.growthDays;
                    }
                    string blockCode = "galvolor:" + trough + "spored-" + facing;
                    Block newBlock = world.GetBlock(new AssetLocation(blockCode));
                    // Logs through the api field inherited from Block, not through the world
                    // passed in.
                    api.World.Logger.Notification("SELTETIA-ExpandedGrowth: Placing block " + blockCode);
                    if (newBlock != null)
                    {
                        world.BlockAccessor.SetBlock(newBlock.BlockId, blockSel.Position);
                        // consume spore item
                        byPlayer.InventoryManager.ActiveHotbarSlot.TakeOut(1);
                        byPlayer.InventoryManager.ActiveHotbarSlot.MarkDirty();
                        // mark dirty and restore data after a 30ms delay
                        world.BlockAccessor.MarkBlockDirty(pos);
                        // The callback captures pos, sporeType and the saved values; if the block
                        // at pos is no longer a sporetrough when it runs, nothing is restored.
                        world.RegisterCallback((float delta) =>
                        {
                            sporetrough spored = world.BlockAccessor.GetBlockEntity(pos) as sporetrough;
                            if (spored != null)
                            {
                                spored.soilType = savedSoil;
                                spored.growthDays = savedDays;
                                // AssignSpore runs after soilType and growthDays are set, and its
                                // soilTypeFinal is kept only when the old entity had none.
                                spored.AssignSpore(sporeType);
                                // If, after assignment, there's a saved value, override the auto-assigned one:
                                if (savedSoilFinal != null)
                                    spored.soilTypeFinal = savedSoilFinal;
                            }
                        }, 30);
                        return true;
                    }
                }
            }
            // Reached when no stage matches or the new block code does not resolve to a block, so
            // vanilla interaction still happens.
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }
        // List of group 1 spores (ground troughs only)
        private static readonly HashSet<string> GroundTroughSpores = new HashSet<string>
		{
			"almondmushroom",
			"bitterbolete",
			"blacktrumpet",
			"chanterelle",
			"commonmorel",
			"deathcap",
			"devilbolete",
			"devilstooth",
			"earthball",
			"elfinsaddle",
			"fieldmushroom",
			"flyagaric",
			"greencrackedrussula",
			"indigomilkcap",
			"jackolantern",
			"kingbolete",
			"lobster",
			"orangeoakbolete",
			"puffball",
			"paddystraw",
			"saffronmilkcap",
			"golddropmilkcap",
			"redwinecap",
			"violetwebcap",
			"witchhat"
		};

        // List of group 2 spores (wall troughs only)
        private static readonly HashSet<string> WallTroughSpores = new HashSet<string>
		{
			"beardedtooth",
			"chickenofthewoods",
			"deerear",
			"dryadsaddle",
			"funeralbell",
			"livermushroom",
			"pinkbonnet",
			"pinkoyster",
			"reishi",
			"shiitake",
			"tinderhoof",
			"whiteoyster"
		};
    }
}
