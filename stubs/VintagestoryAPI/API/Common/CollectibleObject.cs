// Stand-in for the Vintage Story API (not the game): blocks and items as the host builds them from JSON.
using Vintagestory.API.Config;
using System.Text;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public enum EnumItemClass { Block = 0, Item = 1 }
    public enum EnumHandHandling { NotHandled, Handled, PreventDefault, PreventDefaultAction, PreventDefaultAnimation }
    public enum EnumHandling { PassThrough, Handled, PreventDefault, PreventSubsequent }
    public enum EnumTool { Knife }
    public enum EnumMergePriority { AutoMerge, DirectMerge, ConfirmedMerge }

    public partial class CollectibleObject
    {
        protected ICoreAPI api;

        public int Id;
        public AssetLocation Code;
        public string Class;
        public EnumTool? Tool;
        public int MaxStackSize = 64;
        public JsonObject Attributes;
        public VariantDictionary Variant = new();

        public virtual EnumItemClass ItemClass => EnumItemClass.Item;
        public ICoreAPI Api => api;

        public virtual void OnLoaded(ICoreAPI api) { this.api = api; }

        public virtual string GetHeldItemName(ItemStack itemStack) =>
            Lang.Get(Code.Domain + ":" + (ItemClass == EnumItemClass.Block ? "block-" : "item-") + Code.Path);

        /// <summary>
        /// Adds nothing here, whereas the game's base writes the item's description and stats into
        /// dsc.
        /// </summary>
        public virtual void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) { }

        public virtual void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) { }

        /// <summary>How many of the source stack may merge into the sink stack: same collectible and equal attributes.</summary>
        public virtual int GetMergableQuantity(ItemStack sinkStack, ItemStack sourceStack, EnumMergePriority priority)
        {
            if (sinkStack.Collectible != sourceStack.Collectible || !((TreeAttribute)sinkStack.Attributes).ValuesEqual(sourceStack.Attributes)) return 0;
            return Math.Min(MaxStackSize - sinkStack.StackSize, sourceStack.StackSize);
        }

        public override string ToString() => Code?.ToString();
    }

    /// <summary>Variant states by group code; a group the collectible lacks reads as null.</summary>
    public class VariantDictionary : Dictionary<string, string>
    {
        public new string this[string key] { get => TryGetValue(key, out var v) ? v : null; set => base[key] = value; }
    }

    public partial class Item : CollectibleObject
    {
    }

    public partial class Block : CollectibleObject
    {
        public int BlockId { get => Id; set => Id = value; }
        public string EntityClass;
        public bool[] SideSolid = { true, true, true, true, true, true };
        public BlockBehavior[] BlockBehaviors = Array.Empty<BlockBehavior>();
        public Cuboidf[] SelectionBoxes = { new Cuboidf(0, 0, 0, 1, 1, 1) };
        public Cuboidf[] CollisionBoxes = { new Cuboidf(0, 0, 0, 1, 1, 1) };
        public List<JsonObject> BlockEntityBehaviors = new();

        public override EnumItemClass ItemClass => EnumItemClass.Block;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            foreach (var behavior in BlockBehaviors) behavior.OnLoaded(api);
        }

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            bool handled = false;
            foreach (var behavior in BlockBehaviors)
            {
                var handling = EnumHandling.PassThrough;
                handled |= behavior.OnBlockInteractStart(world, byPlayer, blockSel, ref handling);
                if (handling == EnumHandling.PreventSubsequent) break;
            }
            return handled;
        }

        /// <summary>Places this block at the selection's position (already chosen by the caller).</summary>
        public virtual bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
        {
            // Only an empty spot (block id 0) is accepted here, failing with "occupied", whereas
            // the game's check also weighs replaceable blocks, land claims and the block's
            // behaviors.
            if (world.BlockAccessor.GetBlock(blockSel.Position).BlockId != 0) { failureCode = "occupied"; return false; }
            return DoPlaceBlock(world, byPlayer, blockSel, itemstack);
        }

        public virtual bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            world.BlockAccessor.SetBlock(BlockId, blockSel.Position, byItemStack);
            OnBlockPlaced(world, blockSel.Position, byItemStack);
            return true;
        }

        public virtual void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            foreach (var behavior in BlockBehaviors)
            {
                var handling = EnumHandling.PassThrough;
                behavior.OnBlockPlaced(world, blockPos, ref handling);
            }
            world.BlockAccessor.GetBlockEntity(blockPos)?.OnBlockPlaced(byItemStack);
        }

        /// <summary>Broken by a player: drops what GetDrops gives, then the spot turns to air.</summary>
        public virtual void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            world.BlockAccessor.GetBlockEntity(pos)?.OnBlockBroken(byPlayer);
            foreach (var drop in GetDrops(world, pos, byPlayer, dropQuantityMultiplier) ?? Array.Empty<ItemStack>())
            {
                world.SpawnItemEntity(drop, pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }
            world.BlockAccessor.SetBlock(0, pos);
        }

        /// <summary>
        /// Always gives one of this block here, whatever the multiplier, whereas the game builds
        /// drops from the block's Drops list and scales them by it.
        /// </summary>
        public virtual ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f) =>
            new[] { new ItemStack(this, 1) };

        /// <summary>
        /// Only the behaviors run here, whereas the game's base also removes the block entity at
        /// pos.
        /// </summary>
        public virtual void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            foreach (var behavior in BlockBehaviors)
            {
                var handling = EnumHandling.PassThrough;
                behavior.OnBlockRemoved(world, pos, ref handling);
            }
        }

        public virtual string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            var sb = new StringBuilder();
            world.BlockAccessor.GetBlockEntity(pos)?.GetBlockInfo(forPlayer, sb);
            foreach (var behavior in BlockBehaviors) sb.Append(behavior.GetPlacedBlockInfo(world, pos, forPlayer));
            return sb.ToString();
        }

        public virtual Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => SelectionBoxes;

        public T GetBehavior<T>() where T : BlockBehavior => BlockBehaviors.OfType<T>().FirstOrDefault();
    }

    /// <summary>Behaviour that a block type's JSON attaches by name ("behaviors").</summary>
    public partial class BlockBehavior
    {
        public Block block;
        public JsonObject properties;

        public BlockBehavior(Block block) { this.block = block; }

        public virtual void Initialize(JsonObject properties) { this.properties = properties; }
        public virtual void OnLoaded(ICoreAPI api) { }
        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling) => false;
        public virtual void OnBlockPlaced(IWorldAccessor world, BlockPos pos, ref EnumHandling handling) { }
        public virtual void OnBlockRemoved(IWorldAccessor world, BlockPos pos, ref EnumHandling handling) { }
        public virtual string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer) => "";
    }

    public partial class BlockSelection
    {
        public BlockPos Position;
        public BlockFacing Face;
        public Vec3d HitPosition = new Vec3d(0.5, 0.5, 0.5);

        public BlockSelection() { }
        public BlockSelection(BlockPos pos, BlockFacing face, Block block = null) { Position = pos; Face = face; }
    }

    public partial class EntitySelection
    {
        public Entity Entity;
    }
}
