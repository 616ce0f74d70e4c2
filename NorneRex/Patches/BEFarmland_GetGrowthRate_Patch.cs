/*
 * Scales a farmland block's growth rate after the game computes it, using how strongly nearby
 * registered beehives boost the block above (0 to 1). Nothing changes when the registry, position
 * or boost is missing.
 */
using HarmonyLib;
using NorneRex.Registry;
using NorneRex.Utilities;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace NorneRex.Patches;

[HarmonyPatch(typeof(BlockEntityFarmland), nameof(BlockEntityFarmland.GetGrowthRate), [typeof(EnumSoilNutrient)])]
public static class BEFarmland_GetGrowthRate_Patch
{
    [HarmonyPostfix]
    public static void Postfix(BlockEntityFarmland __instance, ref float __result)
    {
        var blockPosAbove = __instance?.Pos?.UpCopy();
        var config = Config.Instance;
        var plantRegistry = __instance?.Api?.GetThisModSystem()?.PlantPositionRegistry;
        if (plantRegistry == null || blockPosAbove == null) return;

        var beehiveEffectiveness = plantRegistry.GetBeehiveBoostEffectiveness(blockPosAbove);

        if (beehiveEffectiveness > 0)
        {
            // For example, effectiveness 0.5 with GrowthSpeedBonus 0.4 gives a multiplier of 1.2.
            float boostMultiplier = 1.0f + beehiveEffectiveness * config.GrowthSpeedBonus;
            __result *= boostMultiplier;
        }
    }
}
