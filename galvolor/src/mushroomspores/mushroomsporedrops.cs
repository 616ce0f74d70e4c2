using System.Collections.Generic;
using HarmonyLib; // Harmony namespace for patching
using Vintagestory.API.Common; // VS API for items and game logic
using Vintagestory.API.MathTools; // VS API for BlockPos and 3D math
using Vintagestory.API.Server; // VS API for server-side logic

namespace galvolor.src.mushroomspores
{
    /// <summary>
    /// Patches the base Block method, so this runs after every block break and must filter by code
    /// path itself.
    /// </summary>
    [HarmonyPatch(typeof(Block), "OnBlockBroken")]
    public class mushroomsporedrops
    {
        /// <summary>
        /// Static and keyed by position; each entry is cleared by a 100 ms callback, so a repeat
        /// break at the same spot within that window drops nothing.
        /// </summary>
        static HashSet<BlockPos> recentlyProcessed = new HashSet<BlockPos>();

        // Harmony Postfix patch to run code after Block.OnBlockBroken
        public static void Postfix(Block __instance, IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
        {
            if (world.Side != EnumAppSide.Server) return;
            if (!__instance.Code.Path.StartsWith("mushroom")) return;

            // Check and mark as recently processed to prevent multiple triggers
            if (recentlyProcessed.Contains(pos)) return;
            recentlyProcessed.Add(pos);

            // Remove after 100 ms (using RegisterCallback)
            world.RegisterCallback(_ => recentlyProcessed.Remove(pos), 100);

            // Get block code parts
            var parts = __instance.Code.Path.Substring("mushroom-".Length).Split('-');
            string cropName = parts[0];

            string sporeItemName = "galvolor:mushroomspores-" + cropName;

            world.Logger.Warning("SELTETIA-ExpandedGrowth: Spore item name: " + sporeItemName);

            // 5% chance
            if (world.Rand.NextDouble() <= 0.05)
            {
                Item sporeItem = world.GetItem(new AssetLocation(sporeItemName));
                if (sporeItem != null)
                {
                    ItemStack stack = new ItemStack(sporeItem, 1);
                    // Offset by 0.5 so the spore spawns at the block's centre.
                    world.SpawnItemEntity(stack, pos.ToVec3d().Add(0.5, 0.5, 0.5));
                    world.Logger.Notification("SELTETIA-ExpandedGrowth: Dropped spore: " + sporeItemName);
                }
                else
                {
                    world.Logger.Warning("SELTETIA-ExpandedGrowth: Spore item not found: " + sporeItemName);
                }
            }
        }
    }
}
