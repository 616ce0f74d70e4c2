// Stand-in for the Vintage Story API (not the game): a block's view of the behaviours of its block entity.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public partial class Block
    {
        /// <summary>The behaviour of type T of the block entity at pos in this block's world, or null.</summary>
        public T GetBEBehavior<T>(BlockPos pos) where T : BlockEntityBehavior =>
            api?.World.BlockAccessor.GetBlockEntity(pos)?.GetBehavior<T>();
    }
}
