// The stand-in host (not the game): the blocks, block entities and dropped items of one side's world.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.Host
{
    public abstract partial class HostWorld : IWorldAccessor, IBlockAccessor
    {
        protected readonly GameHost host;
        private readonly HostCoreApi api;
        private readonly Dictionary<BlockPos, int> blockIds = new();
        private readonly Dictionary<BlockPos, BlockEntity> blockEntities = new();

        public List<Block> BlockList { get; } = new();
        public List<Item> ItemList { get; } = new();
        public Dictionary<AssetLocation, CollectibleObject> ByCode { get; } = new();
        /// <summary>Items dropped into the world (broken blocks, spilled stacks).</summary>
        public List<EntityItem> ItemEntities { get; } = new();
        /// <summary>Every sound played, as "domain:path".</summary>
        public List<string> Sounds { get; } = new();

        protected HostWorld(GameHost host, HostCoreApi api)
        {
            this.host = host;
            this.api = api;
            Calendar = host.Calendar;
        }

        public ICoreAPI Api => api;
        public EnumAppSide Side => api.Side;
        public IBlockAccessor BlockAccessor => this;
        /// <summary>The host's calendar; a test may take it away, as before a client has loaded the world.</summary>
        public IGameCalendar Calendar { get; set; }
        public ILogger Logger => api.Logger;
        public Random Rand { get; set; } = new Random();
        public IList<Block> Blocks => BlockList;
        public IPlayer[] AllOnlinePlayers => host.Joined ? new IPlayer[] { PlayerOfThisSide } : Array.Empty<IPlayer>();
        public ITreeAttribute Config => host.WorldConfig;
        protected abstract IPlayer PlayerOfThisSide { get; }

        public Block GetBlock(int blockId) => blockId >= 0 && blockId < BlockList.Count ? BlockList[blockId] : null;
        public Block GetBlock(AssetLocation blockCode) => ByCode.TryGetValue(blockCode, out var c) ? c as Block : null;
        public Item GetItem(AssetLocation itemCode) => ByCode.TryGetValue(itemCode, out var c) ? c as Item : null;

        public Block GetBlock(BlockPos pos) => BlockList[blockIds.TryGetValue(pos, out int id) ? id : 0];
        public Block GetBlock(int x, int y, int z) => GetBlock(new BlockPos(x, y, z));
        public BlockEntity GetBlockEntity(BlockPos pos) => blockEntities.TryGetValue(pos, out var be) ? be : null;
        public T GetBlockEntity<T>(BlockPos pos) where T : BlockEntity => GetBlockEntity(pos) as T;

        public void SetBlock(int blockId, BlockPos pos) => SetBlock(blockId, pos, null);

        /// <summary>Replaces the block at pos: the old block and its entity are removed, the new block's entity is created and initialized.</summary>
        public virtual void SetBlock(int blockId, BlockPos pos, ItemStack byItemStack)
        {
            pos = pos.Copy();
            if (blockIds.TryGetValue(pos, out int oldId))
            {
                GetBlock(oldId).OnBlockRemoved(this, pos);
                if (blockEntities.Remove(pos, out var oldEntity)) oldEntity.OnBlockRemoved();
                blockIds.Remove(pos);
            }
            if (blockId == 0) return;
            blockIds[pos] = blockId;
            var block = GetBlock(blockId);
            if (block.EntityClass != null) CreateBlockEntity(block, pos);
        }

        private void CreateBlockEntity(Block block, BlockPos pos)
        {
            if (!host.Classes.BlockEntities.TryGetValue(block.EntityClass, out var type))
            {
                Logger.Error("No block entity class registered under '{0}' (block {1})", block.EntityClass, block.Code);
                return;
            }
            var be = (BlockEntity)Activator.CreateInstance(type);
            be.Pos = pos.Copy();
            be.Block = block;
            foreach (var json in block.BlockEntityBehaviors)
            {
                string name = json["name"].AsString();
                if (!host.Classes.BlockEntityBehaviors.TryGetValue(name, out var behaviorType))
                {
                    Logger.Error("No block entity behavior class registered under '{0}'", name);
                    continue;
                }
                var behavior = (BlockEntityBehavior)Activator.CreateInstance(behaviorType, be);
                behavior.properties = json["properties"];
                be.Behaviors.Add(behavior);
            }
            blockEntities[pos] = be;
            be.Initialize(api);
        }

        public void MarkBlockDirty(BlockPos pos, IPlayer skipPlayer = null) => MarkBlockEntityDirty(pos);

        public virtual void MarkBlockEntityDirty(BlockPos pos) { }

        public void BreakBlock(BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1) =>
            GetBlock(pos).OnBlockBroken(this, pos.Copy(), byPlayer, dropQuantityMultiplier);

        public void WalkBlocks(BlockPos minPos, BlockPos maxPos, Action<Block, int, int, int> onBlock, bool centerOrder = false)
        {
            for (int x = Math.Min(minPos.X, maxPos.X); x <= Math.Max(minPos.X, maxPos.X); x++)
                for (int y = Math.Min(minPos.Y, maxPos.Y); y <= Math.Max(minPos.Y, maxPos.Y); y++)
                    for (int z = Math.Min(minPos.Z, maxPos.Z); z <= Math.Max(minPos.Z, maxPos.Z); z++)
                        onBlock(GetBlock(x, y, z), x, y, z);
        }

        /// <summary>
        /// The velocity is ignored, and the entity is only added to ItemEntities, where nothing
        /// moves or ticks it; the game spawns a real entity into the world with that velocity.
        /// </summary>
        public Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null)
        {
            var entity = new EntityItem { Itemstack = itemstack, World = this, Api = api };
            entity.Pos.SetPos(position.X, position.Y, position.Z);
            ItemEntities.Add(entity);
            return entity;
        }

        public long RegisterCallback(Action<float> onDelayedCallbackTick, int millisecondDelay) => api.Event.RegisterCallback(onDelayedCallbackTick, millisecondDelay);
        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0) => api.Event.RegisterGameTickListener(onGameTick, millisecondInterval, initialDelayOffsetMs);
        public void UnregisterGameTickListener(long listenerId) => api.Event.UnregisterGameTickListener(listenerId);

        /// <summary>
        /// No sound is played, unlike the game: only the location string is recorded in Sounds, and
        /// the position, player, pitch, range and volume are dropped.
        /// </summary>
        public void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1) =>
            Sounds.Add(location.ToString());

        public void PlaySoundFor(AssetLocation location, IPlayer forPlayer, bool randomizePitch = true, float range = 32, float volume = 1) =>
            Sounds.Add(location.ToString());

        /// <summary>
        /// Every position, mode and day gets the same copy of the host's Climate values, while the
        /// game's climate varies with place and time.
        /// </summary>
        public ClimateCondition GetClimateAt(BlockPos pos, EnumGetClimateMode mode = EnumGetClimateMode.NowValues, double totalDays = 0) =>
            new ClimateCondition { Temperature = host.Climate.Temperature, WorldGenTemperature = host.Climate.WorldGenTemperature, Rainfall = host.Climate.Rainfall, WorldgenRainfall = host.Climate.WorldgenRainfall };

        public Vec3d GetWindSpeedAt(BlockPos pos) => host.Wind.Clone();
        public Vec3d GetWindSpeedAt(Vec3d pos) => host.Wind.Clone();
    }

    public partial class ServerWorld : HostWorld, IServerWorldAccessor
    {
        public ServerWorld(GameHost host, ServerCoreApi api) : base(host, api) { }

        protected override IPlayer PlayerOfThisSide => host.ServerPlayer;

        /// <summary>The client world follows every block the server sets, and the block entity's data.</summary>
        public override void SetBlock(int blockId, BlockPos pos, ItemStack byItemStack)
        {
            base.SetBlock(blockId, pos, byItemStack);
            // The client world gets the same block at once, and then the block entity data is
            // copied over; the game sends such changes to clients over the network instead.
            host.Client.World.SetBlock(blockId, pos, byItemStack);
            MarkBlockEntityDirty(pos);
        }

        /// <summary>Sends the server block entity's attributes to the client's copy of it.</summary>
        public override void MarkBlockEntityDirty(BlockPos pos)
        {
            var serverEntity = GetBlockEntity(pos);
            var clientEntity = host.Client.World.GetBlockEntity(pos);
            if (serverEntity == null || clientEntity == null) return;
            var tree = new TreeAttribute();
            serverEntity.ToTreeAttributes(tree);
            clientEntity.FromTreeAttributes(tree, host.Client.World);
        }
    }

    public partial class ClientWorld : HostWorld, IClientWorldAccessor
    {
        public ClientWorld(GameHost host, ClientCoreApi api) : base(host, api) { }

        protected override IPlayer PlayerOfThisSide => host.ClientPlayer;
        public IClientPlayer Player => host.ClientPlayer;
    }
}
