// Stand-in for the Vintage Story API (not the game): block entities, created by the world for a block's entityClass.
using System.Text;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public partial class BlockEntity
    {
        public ICoreAPI Api;
        public BlockPos Pos;
        public Block Block;
        public List<BlockEntityBehavior> Behaviors = new();
        protected readonly List<long> TickHandlers = new();

        public virtual void Initialize(ICoreAPI api)
        {
            Api = api;
            foreach (var behavior in Behaviors) behavior.Initialize(api, behavior.properties);
        }

        public virtual long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
        {
            long id = Api.Event.RegisterGameTickListener(onGameTick, millisecondInterval, initialDelayOffsetMs);
            TickHandlers.Add(id);
            return id;
        }

        public virtual void UnregisterGameTickListener(long listenerId)
        {
            Api.Event.UnregisterGameTickListener(listenerId);
            TickHandlers.Remove(listenerId);
        }

        /// <summary>Tells the world that this block entity changed: the server sends it to the client.</summary>
        public virtual void MarkDirty(bool redrawOnClient = false, IPlayer skipPlayer = null) =>
            Api?.World.BlockAccessor.MarkBlockEntityDirty(Pos);

        public virtual void ToTreeAttributes(ITreeAttribute tree)
        {
            tree.SetInt("posx", Pos.X);
            tree.SetInt("posy", Pos.Y);
            tree.SetInt("posz", Pos.Z);
            tree.SetString("blockCode", Block?.Code?.ToString());
            foreach (var behavior in Behaviors) behavior.ToTreeAttributes(tree);
        }

        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            Pos ??= new BlockPos(tree.GetInt("posx"), tree.GetInt("posy"), tree.GetInt("posz"));
            foreach (var behavior in Behaviors) behavior.FromTreeAttributes(tree, worldAccessForResolve);
        }

        public virtual void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            foreach (var behavior in Behaviors) behavior.GetBlockInfo(forPlayer, dsc);
        }

        public virtual void OnBlockPlaced(ItemStack byItemStack = null)
        {
            foreach (var behavior in Behaviors) behavior.OnBlockPlaced(byItemStack);
        }

        /// <summary>The block was removed (broken or replaced): its listeners stop.</summary>
        public virtual void OnBlockRemoved()
        {
            foreach (var behavior in Behaviors) behavior.OnBlockRemoved();
            foreach (long id in TickHandlers.ToArray()) UnregisterGameTickListener(id);
        }

        public virtual void OnBlockBroken(IPlayer byPlayer = null)
        {
            foreach (var behavior in Behaviors) behavior.OnBlockBroken(byPlayer);
        }

        public virtual void OnBlockUnloaded()
        {
            foreach (var behavior in Behaviors) behavior.OnBlockUnloaded();
            foreach (long id in TickHandlers.ToArray()) UnregisterGameTickListener(id);
        }

        public T GetBehavior<T>() where T : class => Behaviors.OfType<T>().FirstOrDefault();
    }

    /// <summary>Behaviour that a block type's JSON attaches to its block entity by name ("entityBehaviors").</summary>
    public partial class BlockEntityBehavior
    {
        public BlockEntity Blockentity;
        public JsonObject properties;

        public BlockEntityBehavior(BlockEntity blockentity) { Blockentity = blockentity; }

        public ICoreAPI Api => Blockentity.Api;
        public BlockPos Pos => Blockentity.Pos;
        public Block Block => Blockentity.Block;

        public virtual void Initialize(ICoreAPI api, JsonObject properties) { this.properties = properties; }
        public virtual void ToTreeAttributes(ITreeAttribute tree) { }
        public virtual void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) { }
        public virtual void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc) { }
        public virtual void OnBlockPlaced(ItemStack byItemStack = null) { }
        public virtual void OnBlockRemoved() { }
        public virtual void OnBlockBroken(IPlayer byPlayer = null) { }
        public virtual void OnBlockUnloaded() { }
    }
}
