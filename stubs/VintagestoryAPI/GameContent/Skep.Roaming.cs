// Stand-in for the Vintage Story game content (not the game): the block entity of a populated skep, which keeps the
// bees of the skep; here it only carries the behaviours that the skep's JSON gives it.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    public partial class BlockEntityBeehive : BlockEntity { }

    /// <summary>Registers the skep's block entity under the class name the game domain's JSON uses.</summary>
    public partial class SkepClassesModSystem : ModSystem
    {
        public override void Start(ICoreAPI api) => api.RegisterBlockEntityClass("Beehive", typeof(BlockEntityBeehive));
    }
}
