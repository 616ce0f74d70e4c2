// Stand-in for the Vintage Story API (not the game): the block members that the NorneRex beehives call
// (looks, selection, interaction help, ambient sound) with the plain behaviour of a full solid block.
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public enum EnumMouseButton { Left, Middle, Right }

    /// <summary>One line of the help shown when the player looks at a block: a mouse button, hotkeys and the stacks it takes.</summary>
    public partial class WorldInteraction
    {
        public string ActionLangCode;
        public EnumMouseButton MouseButton;
        public string HotKeyCode;
        public string[] HotKeyCodes;
        public ItemStack[] Itemstacks;
    }

    /// <summary>The shape file of a block type ("shape": { "base": ... }), under shapes/.</summary>
    public partial class CompositeShape
    {
        public AssetLocation Base;
    }

    public partial class Block
    {
        public CompositeShape Shape;

        public T GetBlockEntity<T>(BlockPos pos) where T : BlockEntity => api?.World.BlockAccessor.GetBlockEntity(pos) as T;

        public virtual bool IsLiquid() => false;

        public virtual JsonObject GetAttributes(IBlockAccessor blockAccessor, BlockPos pos) => Attributes ?? new JsonObject(new JObject());

        /// <summary>0 (silent) to 1: how loud the block's ambient sound plays at pos.</summary>
        public virtual float GetAmbientSoundStrength(IWorldAccessor world, BlockPos pos) => 0;

        public virtual WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer) => Array.Empty<WorldInteraction>();

        /// <summary>The client builds the placed block's mesh from its shape, then lets the block change it.</summary>
        public virtual void OnJsonTesselation(ref MeshData sourceMesh, ref int[] lightRgbsByCorner, BlockPos pos, Block[] chunkExtBlocks, int extIndex3d) { }

        /// <summary>Whether the player selects the single selection box pointed at rather than the whole block.</summary>
        public virtual bool DoParticalSelection(IWorldAccessor world, BlockPos pos) => false;

        public virtual Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos) => new Vec4f(0, 0, 0, 0.5f);
    }
}
