// The stand-in host (not the game): the api objects it hands each side's mods, and their event loops.
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace Vintagestory.Host
{
    public abstract partial class HostCoreApi : ICoreAPI
    {
        public GameHost Host { get; }
        public EnumAppSide Side { get; }
        public Logger Logger { get; }
        public HostModLoader ModLoader { get; }
        public HostEventApi Event { get; }
        /// <summary>
        /// Both sides share the host's one asset manager here, while in the game the server and the
        /// client each have their own asset manager.
        /// </summary>
        public HostAssetManager Assets => Host.Assets;
        public abstract HostWorld HostWorld { get; }

        protected HostCoreApi(GameHost host, EnumAppSide side)
        {
            Host = host;
            Side = side;
            Logger = new Logger(side.ToString(), host.Log);
            ModLoader = new HostModLoader();
            Event = new HostEventApi(host);
        }

        IWorldAccessor ICoreAPI.World => HostWorld;
        ILogger ICoreAPI.Logger => Logger;
        IModLoader ICoreAPI.ModLoader => ModLoader;
        IEventAPI ICoreAPI.Event => Event;
        IAssetManager ICoreAPI.Assets => Assets;

        public void RegisterBlockClass(string className, Type blockType) => Host.Classes.Blocks[className] = blockType;
        public void RegisterItemClass(string className, Type itemType) => Host.Classes.Items[className] = itemType;
        public void RegisterBlockEntityClass(string className, Type blockentityType) => Host.Classes.BlockEntities[className] = blockentityType;
        public void RegisterBlockBehaviorClass(string className, Type blockBehaviorType) => Host.Classes.BlockBehaviors[className] = blockBehaviorType;
        public void RegisterBlockEntityBehaviorClass(string className, Type blockEntityBehaviorType) => Host.Classes.BlockEntityBehaviors[className] = blockEntityBehaviorType;

        public T LoadModConfig<T>(string filename)
        {
            string path = Path.Combine(GamePaths.ModConfig, filename);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
        }

        public void StoreModConfig<T>(T jsonSerializeableData, string filename)
        {
            string path = Path.Combine(GamePaths.ModConfig, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
        }
    }

    public partial class ServerCoreApi : HostCoreApi, ICoreServerAPI
    {
        public ServerWorld World { get; }
        public override HostWorld HostWorld => World;

        public ServerCoreApi(GameHost host) : base(host, EnumAppSide.Server) { World = new ServerWorld(host, this); }

        IServerWorldAccessor ICoreServerAPI.World => World;
        IServerEventAPI ICoreServerAPI.Event => Event;
    }

    public partial class ClientCoreApi : HostCoreApi, ICoreClientAPI
    {
        public ClientWorld World { get; }
        public override HostWorld HostWorld => World;
        /// <summary>
        /// Comes from the host's IsSinglePlayer setting, which is true unless a test sets it false,
        /// rather than from how the game was started as in the game.
        /// </summary>
        public bool IsSinglePlayer => Host.IsSinglePlayer;

        public ClientCoreApi(GameHost host) : base(host, EnumAppSide.Client) { World = new ClientWorld(host, this); }

        IClientWorldAccessor ICoreClientAPI.World => World;
        IClientEventAPI ICoreClientAPI.Event => Event;
    }

    /// <summary>The mod systems of one side, in the order they were started.</summary>
    public partial class HostModLoader : IModLoader
    {
        public List<ModSystem> Systems { get; } = new();

        public T GetModSystem<T>(bool withInheritance = true) where T : ModSystem =>
            (T)Systems.FirstOrDefault(s => withInheritance ? s is T : s.GetType() == typeof(T));

        public ModSystem GetModSystem(string fullName) => Systems.FirstOrDefault(s => s.GetType().FullName == fullName);

        public bool IsModSystemEnabled(string fullName) => GetModSystem(fullName) != null;
    }

    /// <summary>Tick listeners and callbacks of one side, run by the host as game time passes.</summary>
    public partial class HostEventApi : IServerEventAPI, IClientEventAPI
    {
        private class Listener
        {
            public Action<float> Handler;
            public int Interval;
            public long Due, Last;
            public bool Once;
        }

        private readonly GameHost host;
        private readonly SortedDictionary<long, Listener> listeners = new();
        private long nextId = 1;

        public HostEventApi(GameHost host) { this.host = host; }

        public event PlayerDelegate PlayerJoin;

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0) =>
            Add(new Listener { Handler = onGameTick, Interval = millisecondInterval, Due = host.ElapsedMilliseconds + millisecondInterval + initialDelayOffsetMs, Last = host.ElapsedMilliseconds });

        public long RegisterCallback(Action<float> onDelayedCallbackTick, int millisecondDelay) =>
            Add(new Listener { Handler = onDelayedCallbackTick, Due = host.ElapsedMilliseconds + millisecondDelay, Last = host.ElapsedMilliseconds, Once = true });

        public void UnregisterGameTickListener(long listenerId) => listeners.Remove(listenerId);

        private long Add(Listener listener)
        {
            listeners[nextId] = listener;
            return nextId++;
        }

        /// <summary>Runs every listener and callback that is due at the host's current time, once, with the time since its last run.</summary>
        internal void Tick()
        {
            long now = host.ElapsedMilliseconds;
            foreach (var (id, listener) in listeners.ToArray())
            {
                if (listener.Due > now || !listeners.ContainsKey(id)) continue;
                float dt = (now - listener.Last) / 1000f;
                listener.Last = now;
                if (listener.Once) listeners.Remove(id);
                else listener.Due = now + Math.Max(1, listener.Interval);
                listener.Handler(dt);
            }
        }

        internal void TriggerPlayerJoin(IServerPlayer player) => PlayerJoin?.Invoke(player);
    }
}
