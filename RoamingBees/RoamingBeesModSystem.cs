/*
 * Registers the roaming-bee block and block-entity behavior classes and keeps Config.Instance in
 * step between server and clients. Start loads RoamingBees.json and writes it back. On the server,
 * the config is sent to each joining player and rebroadcast after a ConfigLib setting change. A
 * client replaces its config with each received copy but keeps its own particle and
 * eyes-and-antennae settings. A second channel carries BeeSpawnPacket: the server keeps
 * ServerChannel, and the client routes packets to a BeeSpawnPacketDistributor.
 */
using ConfigLib;

using RoamingBees.Behaviors;
using RoamingBees.Particles;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace RoamingBees;

public class RoamingBeesModSystem : ModSystem
{
    public const string CONFIG_CHANNEL_NAME = "roamingbees-config";

    private ConfigLibModSystem? configLibSystem;
    /// <summary>
    /// Null on the client, since Start sets it with an 'as' cast that fails there.
    /// </summary>
    private ICoreServerAPI serverApi;
    private ICoreAPI api;


    #region Config Lib Subscription Code

    private void SubscribeToConfigChange(ICoreAPI api)
    {
        configLibSystem = api.ModLoader.GetModSystem<ConfigLibModSystem>();
        // Without ConfigLib, nothing is subscribed and the config comes only from the file and the
        // server.
        if (configLibSystem == null) return;

        configLibSystem.SettingChanged += OnSettingChanged;
        configLibSystem.ConfigsLoaded += OnConfigsLoaded;
    }

    private void UnsubscribeFromConfigChange()
    {
        if (configLibSystem == null) return;

        configLibSystem.SettingChanged -= OnSettingChanged;
        configLibSystem.ConfigsLoaded -= OnConfigsLoaded;
    }

    /// <summary>
    /// Copies ConfigLib's values into the current instance in place, without replacing it.
    /// </summary>
    private void OnConfigsLoaded()
    {
        var config = configLibSystem?.GetConfig("roamingbees");
        config?.AssignSettingsValues(Config.Instance);
    }

    /// <summary>
    /// Reloads the file first, then applies the changed setting on top of it, then broadcasts the
    /// result. On a client, serverApi is null, so no broadcast happens. Errors are logged and go no
    /// further.
    /// </summary>
    private void OnSettingChanged(string domain, IConfig config, ISetting setting)
    {
        if (domain != "roamingbees") return;
        try
        {
            if (api != null)
                Config.Instance = api.LoadModConfig<Config>("RoamingBees.json") ?? Config.Instance;
            setting.AssignSettingValue(Config.Instance);
            serverApi?.Network.GetChannel(CONFIG_CHANNEL_NAME).BroadcastPacket(Config.Instance);
        }
        catch (Exception e)
        {
            Mod.Logger.Error(e);
        }
    }

    #endregion

    #region Config Loading Code

    private void InitializeConfig(ICoreAPI api)
    {
        try
        {
            // A null result is replaced with defaults below.
            Config.Instance = api.LoadModConfig<Config>("RoamingBees.json");
            if (Config.Instance == null)
            {
                Config.Instance = new Config();
            }

            // Writing right after loading leaves a file that lists every property, defaults
            // included.
            api.StoreModConfig(Config.Instance, "RoamingBees.json");

            if (serverApi != null)
            {
                // Only the server subscribes. If loading throws before this line, joining players
                // are not sent the config.
                serverApi.Event.PlayerJoin += OnPlayerJoin;
            }
        }
        catch (Exception e)
        {
            Mod.Logger.Error("Could not load config! Loading default settings instead.");
            Mod.Logger.Error(e);
            Config.Instance = new Config();
        }
    }

    private void OnPlayerJoin(IServerPlayer byPlayer)
    {
        serverApi.Network.GetChannel(CONFIG_CHANNEL_NAME).SendPacket(Config.Instance, byPlayer);
    }

    /// <summary>
    /// The received object becomes the instance. EyesAndAntennaeEnabled is not in the packet, so
    /// without the copy below it would be reset to false.
    /// </summary>
    private void OnConfigReceivedFromServer(Config packet)
    {
        var oldConfig = Config.Instance;
        Config.Instance = packet;
        if (oldConfig == null) return;

        // Particles are a client-side preference, so keep the local value instead of the server's.
        Config.Instance.ReceiveParticles = oldConfig.ReceiveParticles;
        Config.Instance.EyesAndAntennaeEnabled = oldConfig.EyesAndAntennaeEnabled;
    }

    #endregion

    #region Mod Initialization Code

    internal BeeSpawnPacketDistributor BeeSpawnPacketDistributor { get; private set; }
    internal int GlobalActiveBees { get; set; } = 0;

    public override void Start(ICoreAPI api)
    {
        this.api = api;
        serverApi = api as ICoreServerAPI; // InitializeConfig subscribes to PlayerJoin on the server
        api.RegisterBlockBehaviorClass("BlockBehaviorRoamingBees", typeof(BlockBehaviorRoamingBees));
        api.RegisterBlockEntityBehaviorClass("BlockEntityBehaviorRoamingBees", typeof(BlockEntityBehaviorRoamingBees));

        InitializeConfig(api);

        try
        {
            // Exceptions here are logged at verbose level and otherwise ignored.
            if (api.ModLoader.IsModSystemEnabled("ConfigLib.ConfigLibModSystem"))
                SubscribeToConfigChange(api);
        }
        catch (Exception)
        {
            Mod.Logger.VerboseDebug("Failed to subscribe to config change");
        }
    }

    public override void StartServerSide(ICoreServerAPI serverApi)
    {
        this.serverApi = serverApi;
        ServerChannel = serverApi.Network
            .RegisterChannel(BlockEntityBehaviorRoamingBees.NETWORK_CHANNEL_NAME)
            .RegisterMessageType<BeeSpawnPacket>();

        // The client registers the same channel name and message type in StartClientSide; the two
        // sides must match.
        serverApi.Network.RegisterChannel(CONFIG_CHANNEL_NAME).RegisterMessageType<Config>();
    }

    public override void StartClientSide(ICoreClientAPI clientApi)
    {
        // A lambda is used so that each call reads whichever Config.Instance is current, including
        // one received later from the server.
        BeeSpawnPacketDistributor = new BeeSpawnPacketDistributor { ReceiveParticles = () => Config.Instance.ReceiveParticles };
        clientApi.Network.RegisterChannel(BlockEntityBehaviorRoamingBees.NETWORK_CHANNEL_NAME)
            .RegisterMessageType<BeeSpawnPacket>()
            .SetMessageHandler<BeeSpawnPacket>(BeeSpawnPacketDistributor.HandleBeeParticleSpawn);
        clientApi.Network.RegisterChannel(CONFIG_CHANNEL_NAME)
            .RegisterMessageType<Config>()
            .SetMessageHandler<Config>(OnConfigReceivedFromServer);
    }

    /// <summary>
    /// Runs after PlantPositionRegistryModSystem, which uses 0.1.
    /// </summary>
    public override double ExecuteOrder() => 0.12;

    public IServerNetworkChannel? ServerChannel { get; private set; }

    public override void Dispose()
    {
        BeeSpawnPacketDistributor?.Clear();

        if (serverApi != null)
        {
            serverApi.Event.PlayerJoin -= OnPlayerJoin;
        }

        if (api?.ModLoader.IsModSystemEnabled("ConfigLib.ConfigLibModSystem") ?? false)
            UnsubscribeFromConfigChange();
    }
    #endregion
}
