/*
 * Sets up the beehive mod on both sides: it registers the block, behavior and block entity
 * classes, the two network channels, and the Harmony patches. It also keeps one shared
 * Config.Instance in step between server and clients. The server loads the config file, sends it
 * to each joining player, and broadcasts it again whenever a ConfigLib setting changes. A client
 * loads its own file, then replaces it with packets from the server, but keeps its local
 * display-only preferences. The start methods must run before any handler, because they set
 * serverApi and the channels that the handlers use.
 */
using HarmonyLib;
using NorneRex.BlockEntities;
using NorneRex.Behaviors;
using NorneRex.Blocks;
using NorneRex.Registry;
using NorneRex.Particles;
using System;
using System.Reflection;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace NorneRex;

public class NorneRexModSystem : ModSystem
{
    /// <summary>
    /// Owned here so that Dispose can remove the same patch set it applied.
    /// </summary>
    private Harmony _harmony;

    /// <summary>
    /// Only set in StartServerSide, so a non-null value is what tells the shared methods they are
    /// running on the server.
    /// </summary>
    private ICoreServerAPI serverApi;
    
    internal PlantPositionRegistry PlantPositionRegistry { get; private set; }
    
    internal BeeSpawnPacketDistributor BeeSpawnPacketDistributor { get; private set; }
    
    /// <summary>
    /// Mutable running count on the mod system instance, so every caller sees the same value.
    /// </summary>
    internal int GlobalActiveBees { get; set; }
    
    public const string CONFIG_CHANNEL_NAME = "nornerex-config";

    /// <summary>
    /// Called on both server and client sides - Registers blocks, entities, and network channels (shared registration)
    /// </summary>
    /// <param name="api"></param>
    public override void Start(ICoreAPI api)
    {
        // Created in Start, so the registry exists on both server and client.
        PlantPositionRegistry = new PlantPositionRegistry(api);
        
        api.RegisterBlockBehaviorClass("BlockBehaviorBeehiveAffected", typeof(BlockBehaviorBeehiveAffected));
        api.RegisterBlockClass("BlockBeehiveFrame", typeof(BlockBeehiveFrame));
        api.RegisterBlockClass("BlockReusableBeehive", typeof(BlockReusableBeehive));
        api.RegisterBlockEntityClass("BlockEntityReusableBeehive", typeof(BlockEntityReusableBeehive));
        
        // The server and client must register channels and message types the same way, which is
        // why this happens in Start rather than in a side-specific method.
        api.Network.RegisterChannel(HiveParticlesManager.NETWORK_CHANNEL_NAME)
            .RegisterMessageType<BeeSpawnPacket>();
        
        api.Network.RegisterChannel(CONFIG_CHANNEL_NAME)
            .RegisterMessageType<Config>();

        _harmony = new Harmony("com.calmeria.beehives");
        // Skips PatchAll when patches under this id already exist, so a second Start in the same
        // process does not apply them twice.
        if (!Harmony.HasAnyPatches(_harmony.Id)) _harmony.PatchAll();
    }

    /// <summary>
    /// Called on both server and client sides - Unpatch harmony patches and clear global static members
    /// </summary>
    public override void Dispose()
    {
        _harmony?.UnpatchAll("com.calmeria.beehives");
        // Only the client creates the distributor, so on the server this is null and the call is
        // skipped.
        BeeSpawnPacketDistributor?.Clear();
        
        if (serverApi != null)
        {
            // Pairs with the subscription made in InitializeConfig on the server.
            serverApi.Event.PlayerJoin -= OnPlayerJoin;
        }
        
        base.Dispose();
    }

    /// <summary>
    /// Called on server side - Initialize config and setup config change subscriptions
    /// </summary>
    /// <param name="api"></param>
    public override void StartServerSide(ICoreServerAPI api)
    {
        // Must be assigned before InitializeConfig, because that method checks it to decide
        // whether to hook PlayerJoin.
        serverApi = api;
        
        InitializeConfig(api);

        try
        {
            // A failed reflection lookup only loses live config updates, so the error is logged
            // and startup continues.
            SubscribeToConfigChange(api);
        }
        catch (Exception e)
        {
            Mod.Logger.VerboseDebug("Failed to subscribe to config change");
            Mod.Logger.VerboseDebug(e.StackTrace);
        }
    }

    /// <summary>
    /// Called on client side - Setup client message handlers and initialize config
    /// </summary>
    /// <param name="api"></param>
    public override void StartClientSide(ICoreClientAPI api)
    {
        InitializeConfig(api);
        
        BeeSpawnPacketDistributor = new BeeSpawnPacketDistributor();
        api.Network.GetChannel(HiveParticlesManager.NETWORK_CHANNEL_NAME)
            ?.SetMessageHandler<BeeSpawnPacket>(BeeSpawnPacketDistributor.HandleBeeParticleSpawn);

        // Handler replaces the client's loaded config with the server's copy.
        api.Network.GetChannel(CONFIG_CHANNEL_NAME)
            ?.SetMessageHandler<Config>(OnConfigReceivedFromServer);

        try
        {
            SubscribeToConfigChange(api);
        }
        catch (Exception e)
        {
            Mod.Logger.VerboseDebug("Failed to subscribe to config change");
            Mod.Logger.VerboseDebug(e.StackTrace);
        }
    }

    private void SubscribeToConfigChange(ICoreAPI api)
    {
        // ConfigLib is found by name and reached through reflection, so there is no compile-time
        // dependency on it; when it isn't loaded, nothing is subscribed.
        var configLibModSystem = api.ModLoader.GetModSystem("ConfigLib.ConfigLibModSystem");
        if (configLibModSystem == null) 
        {
            return;
        }

        var eventInfo = configLibModSystem.GetType().GetEvent("SettingChanged");
        eventInfo?.AddEventHandler(configLibModSystem, new Action<string, object, object>(OnSettingChanged));
    }

    private void OnSettingChanged(string domain, object config, object setting)
    {
        if (domain != "nornerex") return;

        try
        {
            // The setting's InGui text is used as the Config property name, so it has to match one
            // exactly or the setter lookup fails.
            string name = setting.GetType().GetProperty("InGui").GetGetMethod().Invoke(setting, null).ToString();
            object jsonValue = setting.GetType().GetProperty("Value").GetGetMethod().Invoke(setting, null);
            object valueToken = jsonValue.GetType().PropertyGetter("Token").Invoke(jsonValue, null);
            var value = valueToken.GetType().PropertyGetter("Value").Invoke(valueToken, null);

            var prop = Config.Instance.GetType().PropertySetter(name);
            Type parameterType = prop.GetParameters()[0].ParameterType;
            // Converts to the setter's parameter type, e.g. a value of 500 for the int property
            // BeesPerParticle becomes int 500.
            value = Convert.ChangeType(value, parameterType);

            prop.Invoke(Config.Instance, new object[] { value });

            if (serverApi != null)
            {
                // After a server-side change, every connected client receives the whole updated
                // config.
                serverApi.Network.GetChannel(CONFIG_CHANNEL_NAME).BroadcastPacket(Config.Instance);
                Mod.Logger.Debug($"Config changed on server, setting: {name} = {value}");
            }
        }
        catch (Exception e)
        {
            Mod.Logger.Error(e);
        }
    }
    
    /// <summary>
    /// Server values replace the client's config, but the three client-only preferences are copied
    /// back from the previous instance.
    /// </summary>
    private void OnConfigReceivedFromServer(Config packet)
    {
        Config oldValue = Config.Instance;
        Config.Instance = packet;
        if (oldValue == null) return;
        
        Config.Instance.ReceiveParticles = oldValue.ReceiveParticles;
        Config.Instance.InformationVerbosity = oldValue.InformationVerbosity;
        Config.Instance.EyesAndAntennaeEnabled = oldValue.EyesAndAntennaeEnabled;
    }

    /// <summary>
    /// Load the configuration for the Mod on either client or server
    /// When used on server side, also require server do a broadcast to update the client side configuration
    /// </summary>
    /// <param name="api"></param>
    private void InitializeConfig(ICoreAPI api)
    {
        try
        {
            // Returns null when no file exists; defaults are then created and written below.
            Config.Instance = api.LoadModConfig<Config>("NorneRex.json");

            if (Config.Instance == null)
            {
                Config.Instance = new Config();
            }
            
            // Writing the file back creates it on first run with all current fields filled in.
            api.StoreModConfig(Config.Instance, "NorneRex.json");

            if (serverApi != null)
            {
                serverApi.Event.PlayerJoin += OnPlayerJoin;
            }
        }
        catch (Exception e)
        {
            Mod.Logger.Error("Could not load config! Loading default settings instead.");
            Mod.Logger.Error(e);
            // On a load error the defaults are used in memory but not saved.
            Config.Instance = new Config();
        }            
    }
    
    private void OnPlayerJoin(IServerPlayer byPlayer)
    {
        // Each joining player gets the server's config, which then goes through
        // OnConfigReceivedFromServer.
        serverApi.Network.GetChannel(CONFIG_CHANNEL_NAME).SendPacket(Config.Instance, byPlayer);
    }
}
