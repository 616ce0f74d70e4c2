/*
 * Turns a grid of fields and rows into world block positions relative to a selected block, with
 * the grid turned to match a facing direction. It also checks whether the whole rectangle is free.
 * GetBlocksAvailableHorizontal uses GetLeftToRightPositionHorizontal to find the far corner, then
 * walks every block between the two corners.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace SharedLibrary
{
    public class BlockPosCalculator
    {
        /// <summary>
        /// Get the nth postion from the selected position. Based on the facing direction of the placer.  
        /// </summary>
        /// <param name="addField">Height</param>
        /// <param name="addrow">Width</param>
        /// <param name="facing"></param>
        /// <param name="blockPos">Selected Position</param>
        /// <returns></returns>
        public static BlockPos GetLeftToRightPositionHorizontal(int addField, int addrow, BlockFacing facing, BlockPos blockPos)
        {
            // Rows run toward the facing side and fields run a quarter turn clockwise from it.
            // Example: NORTH with addField 2 and addrow 3 from (10, y, 10) gives (12, y, 7),
            // because north is -Z and east is +X.
            if (facing == BlockFacing.NORTH)
            {
                return blockPos.NorthCopy(addrow).EastCopy(addField);
            }
            else if (facing == BlockFacing.EAST)
            {
                return blockPos.EastCopy(addrow).SouthCopy(addField);
            }
            else if (facing == BlockFacing.SOUTH)
            {
                return blockPos.SouthCopy(addrow).WestCopy(addField);
            }
            // Any facing not matched above, UP and DOWN included, uses the west layout.
            return blockPos.WestCopy(addrow).NorthCopy(addField);
        }

        public static bool GetBlocksAvailableHorizontal(int fields, int rows, BlockFacing facing, BlockPos selectedPos, IWorldAccessor world)
        {
            var available = true;
            // The offsets are one less than the counts because the selected block is the first
            // field and row. A 3-by-2 area uses offsets 2 and 1.
            var endPos = GetLeftToRightPositionHorizontal(fields - 1, rows - 1, facing, selectedPos);
            world.BlockAccessor.WalkBlocks(selectedPos, endPos, (block, x, y, z) =>
            {
                // A block id of 0 counts as empty, and any other id marks the area as unavailable.
                // The walk does not stop early, so every block in the box is visited.
                if (block.Id != 0)
                {
                    available = false;
                }
            });

            return available;
        }
    }
}
