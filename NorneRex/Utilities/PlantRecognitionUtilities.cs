/*
 * Classifies blocks as crops or flowers for the beehive logic. Some flowering checks read the
 * block entity at the given position, so callers must pass a matching accessor and position.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace NorneRex.Utilities
{
    public static class PlantRecognitionUtilities
    {
        public static bool IsCrop(this Block block)
        {
            if (block is BlockCrop) return true;
                
            else return false;
        }

        public static bool IsFlower(this Block block, IBlockAccessor accessor, BlockPos pos)
        {
            // Water plants, ferns and reeds never count as flowers, even though later checks might
            // otherwise match them.
            if (block is BlockFern || block is BlockWaterLily || block is BlockWaterPlant || block is BlockReeds) return false;

            if (block is BlockBerryBush)
            {
                var bush = accessor.GetBlockEntity(pos) as BlockEntityBerryBush;
                // A berry bush counts only while it is flowering; if there is no entity, the
                // checks below still run.
                if (bush != null) return bush.IsFlowering;
            }

            if (block is BlockPlant && !(block is BlockTallGrass)) return true; // don't use grass
            
            if (block is BlockFruitTreePart)
            {
                var fruitTree = accessor.GetBlockEntity(pos) as BlockEntityFruitTreeFoliage;
                // A fruit tree part counts only when its foliage is in the Flowering state.
                if (fruitTree != null) return fruitTree.FoliageState == EnumFoliageState.Flowering;
            } 
            
            return false;
        }

        public static bool IsPlant(Block block, IBlockAccessor accessor, BlockPos pos)
        {
            return (IsCrop(block) || IsFlower(block, accessor, pos));
        }
    }
}
