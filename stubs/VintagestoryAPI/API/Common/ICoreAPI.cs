// Stand-in for the Vintage Story API (not the game): what the game hands a mod on each side.
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public partial interface ICoreAPI
    {
        EnumAppSide Side { get; }
        IWorldAccessor World { get; }
        ILogger Logger { get; }
        IModLoader ModLoader { get; }
        IEventAPI Event { get; }
        IAssetManager Assets { get; }

        void RegisterBlockClass(string className, Type blockType);
        void RegisterItemClass(string className, Type itemType);
        void RegisterBlockEntityClass(string className, Type blockentityType);
        void RegisterBlockBehaviorClass(string className, Type blockBehaviorType);
        void RegisterBlockEntityBehaviorClass(string className, Type blockEntityBehaviorType);

        /// <summary>Reads ModConfig/filename as JSON; null when the file is not there.</summary>
        T LoadModConfig<T>(string filename);
        void StoreModConfig<T>(T jsonSerializeableData, string filename);
    }

    public partial interface IModLoader
    {
        T GetModSystem<T>(bool withInheritance = true) where T : ModSystem;
        ModSystem GetModSystem(string fullName);
        bool IsModSystemEnabled(string fullName);
    }

    public partial interface IEventAPI
    {
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
        void UnregisterGameTickListener(long listenerId);
        long RegisterCallback(Action<float> onDelayedCallbackTick, int millisecondDelay);
    }

    public partial interface IAsset
    {
        AssetLocation Location { get; }
        byte[] Data { get; }
        string ToText();
        T ToObject<T>();
    }

    public partial interface IAssetManager
    {
        IAsset Get(AssetLocation location);
        IAsset TryGet(AssetLocation location, bool loadAsset = true);
    }

    public partial interface IWorldAccessor
    {
        ICoreAPI Api { get; }
        EnumAppSide Side { get; }
        IBlockAccessor BlockAccessor { get; }
        IGameCalendar Calendar { get; }
        ILogger Logger { get; }
        Random Rand { get; }
        IList<Block> Blocks { get; }
        IPlayer[] AllOnlinePlayers { get; }
        ITreeAttribute Config { get; }

        Block GetBlock(int blockId);
        Block GetBlock(AssetLocation blockCode);
        Item GetItem(AssetLocation itemCode);
        Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null);
        long RegisterCallback(Action<float> onDelayedCallbackTick, int millisecondDelay);
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
        void UnregisterGameTickListener(long listenerId);
        void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        void PlaySoundFor(AssetLocation location, IPlayer forPlayer, bool randomizePitch = true, float range = 32, float volume = 1);
    }

    public partial interface IBlockAccessor
    {
        Block GetBlock(BlockPos pos);
        Block GetBlock(int x, int y, int z);
        Block GetBlock(AssetLocation code);
        void SetBlock(int blockId, BlockPos pos);
        void SetBlock(int blockId, BlockPos pos, ItemStack byItemStack);
        BlockEntity GetBlockEntity(BlockPos pos);
        T GetBlockEntity<T>(BlockPos pos) where T : BlockEntity;
        void MarkBlockDirty(BlockPos pos, IPlayer skipPlayer = null);
        void MarkBlockEntityDirty(BlockPos pos);
        /// <summary>Calls onBlock for every block from minPos to maxPos (both inclusive, air too).</summary>
        void WalkBlocks(BlockPos minPos, BlockPos maxPos, Action<Block, int, int, int> onBlock, bool centerOrder = false);
    }

    public partial interface IGameCalendar
    {
        double TotalHours { get; }
        double TotalDays { get; }
        float HourOfDay { get; }
        float HoursPerDay { get; }
        int DaysPerMonth { get; }
        int Year { get; }
        int Month { get; }
        EnumSeason GetSeason(BlockPos pos);
    }

    public enum EnumSeason { Spring, Summer, Fall, Winter }
}
