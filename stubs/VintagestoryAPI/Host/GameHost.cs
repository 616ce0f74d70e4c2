// The stand-in host (not the game): one in-process game with a server and a client side, started on a list of mod folders.
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.Loader;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Vintagestory.Host
{
    public partial class GameHost : IDisposable
    {
        public ClassRegistry Classes { get; } = new();
        public HostAssetManager Assets { get; } = new();
        public HostCalendar Calendar { get; } = new() { TotalHours = 4 * 9 * 24 + 8 };
        public ServerCoreApi Server { get; }
        public ClientCoreApi Client { get; }
        public HostPlayer ServerPlayer { get; }
        public HostPlayer ClientPlayer { get; }
        public PlayerInventory Inventory { get; } = new();
        public List<Mod> Mods { get; } = new();
        /// <summary>Every log line of both sides.</summary>
        public List<string> Log { get; } = new();
        public long ElapsedMilliseconds { get; private set; }
        public bool Joined { get; private set; }
        public bool IsSinglePlayer { get; set; } = true;

        /// <summary>World state the host sets and the mods read: climate, wind, rooms, the world config.</summary>
        public ClimateCondition Climate { get; } = new() { Temperature = 20, WorldGenTemperature = 20, Rainfall = 0, WorldgenRainfall = 0.5f };
        public Vec3d Wind { get; set; } = new Vec3d(0.2, 0, 0);
        public List<Room> Rooms { get; } = new();
        public TreeAttribute WorldConfig { get; } = new();

        private GameHost(string dataPath)
        {
            GamePaths.DataPath = dataPath;
            Directory.CreateDirectory(dataPath);
            Server = new ServerCoreApi(this);
            Client = new ClientCoreApi(this);
            // Both sides' players share one position, one controls object and one inventory, so a
            // change on one side shows on the other at once; in the game each side has its own
            // copy.
            var pos = new EntityPos();
            var controls = new EntityControls();
            ServerPlayer = new HostPlayer(Server.World, Inventory, pos, controls);
            ClientPlayer = new HostPlayer(Client.World, Inventory, pos, controls);
        }

        /// <summary>Starts the game on the mod folders (each with modinfo.json, its assembly and assets/), as the game loads mods.</summary>
        public static GameHost Start(string dataPath, params string[] modFolders)
        {
            var host = new GameHost(dataPath);
            Lang.Clear();
            host.Assets.AddAssetsFolder(Path.Combine(Path.GetDirectoryName(typeof(GameHost).Assembly.Location), "assets"));
            var modAssemblies = new List<(Mod, Assembly[])>
            {
                (new Mod { Info = new ModInfo { ModID = "game", Name = "Vintage Story stand-in" } }, new[] { typeof(GameHost).Assembly }),
            };
            foreach (var folder in modFolders)
            {
                var info = JObject.Parse(File.ReadAllText(Path.Combine(folder, "modinfo.json")));
                var mod = new Mod
                {
                    Info = new ModInfo { ModID = info["modid"]?.ToString(), Name = info["name"]?.ToString(), Version = info["version"]?.ToString(), Side = info["side"]?.ToString() ?? "Universal" },
                    FolderPath = folder,
                    Logger = new Logger(info["modid"]?.ToString(), host.Log),
                };
                host.Assets.AddAssetsFolder(Path.Combine(folder, "assets"));
                modAssemblies.Add((mod, LoadModAssemblies(folder)));
            }
            foreach (var (domain, folder) in host.Assets.Roots)
            {
                string lang = Path.Combine(folder, "lang", "en.json");
                if (File.Exists(lang)) Lang.Load(domain, File.ReadAllText(lang));
            }
            host.Mods.AddRange(modAssemblies.Select(m => m.Item1));

            var sides = new HostCoreApi[] { host.Server, host.Client };
            foreach (var api in sides) host.CreateModSystems(api, modAssemblies);
            foreach (var api in sides) foreach (var system in api.ModLoader.Systems) system.StartPre(api);
            foreach (var api in sides) foreach (var system in api.ModLoader.Systems) system.Start(api);
            foreach (var api in sides)
            {
                ContentLoader.Load(api.HostWorld, host.Classes, host.Assets);
                foreach (var system in api.ModLoader.Systems) system.AssetsLoaded(api);
            }
            foreach (var system in host.Server.ModLoader.Systems) system.StartServerSide(host.Server);
            foreach (var system in host.Client.ModLoader.Systems) system.StartClientSide(host.Client);
            return host;
        }

        /// <summary>The build output of the mod in the repository folder (e.g. "galvolor"): the nearest &lt;folder&gt;/bin/mod above the running program.</summary>
        public static string ModFolder(string repositoryFolder)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, repositoryFolder, "bin", "mod");
                if (File.Exists(Path.Combine(candidate, "modinfo.json"))) return candidate;
            }
            throw new DirectoryNotFoundException("No built mod folder " + repositoryFolder + "/bin/mod");
        }

        /// <summary>The mod's own assemblies: the dlls in its folder that build on the game's API (libraries beside them are left to the runtime).</summary>
        private static Assembly[] LoadModAssemblies(string folder)
        {
            string apiName = typeof(GameHost).Assembly.GetName().Name;
            var assemblies = new List<Assembly>();
            foreach (var dll in Directory.GetFiles(folder, "*.dll").OrderBy(f => f))
            {
                using (var pe = new PEReader(File.OpenRead(dll)))
                {
                    if (!pe.HasMetadata) continue;
                    var md = pe.GetMetadataReader();
                    if (!md.IsAssembly || md.GetString(md.GetAssemblyDefinition().Name) == apiName) continue;
                    if (!md.AssemblyReferences.Any(r => md.GetString(md.GetAssemblyReference(r).Name) == apiName)) continue;
                }
                var name = AssemblyName.GetAssemblyName(dll);
                assemblies.Add(AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name)
                    ?? AssemblyLoadContext.Default.LoadFromAssemblyPath(Path.GetFullPath(dll)));
            }
            return assemblies.ToArray();
        }

        /// <summary>One instance of every mod system of every mod for this side (a client-side mod has none on the server), in ExecuteOrder.</summary>
        private void CreateModSystems(HostCoreApi api, List<(Mod Mod, Assembly[] Assemblies)> modAssemblies)
        {
            foreach (var (mod, assemblies) in modAssemblies)
            {
                if (api.Side == EnumAppSide.Server && mod.Info.Side?.ToLowerInvariant() == "client") continue;
                if (api.Side == EnumAppSide.Client && mod.Info.Side?.ToLowerInvariant() == "server") continue;
                var systems = assemblies.SelectMany(a => a.GetTypes())
                    .Where(t => t.IsSubclassOf(typeof(ModSystem)) && !t.IsAbstract && (mod.Info.ModID != "game" || t.Namespace == "Vintagestory.GameContent"))
                    .Select(t => (ModSystem)Activator.CreateInstance(t)).ToList();
                foreach (var system in systems) system.Mod = mod;
                mod.Systems = systems;
                mod.Logger ??= api.Logger;
                api.ModLoader.Systems.AddRange(systems.Where(s => s.ShouldLoad(api)));
            }
            var ordered = api.ModLoader.Systems.OrderBy(s => s.ExecuteOrder()).ToList();
            api.ModLoader.Systems.Clear();
            api.ModLoader.Systems.AddRange(ordered);
            foreach (var rooms in ordered.OfType<RoomRegistry>()) rooms.DeclaredRooms = Rooms;
        }

        /// <summary>The player joins the world and becomes ready.</summary>
        public void JoinPlayer()
        {
            Joined = true;
            Server.Event.TriggerPlayerJoin(ServerPlayer);
            OnClientPlayerReady();
        }

        partial void OnClientPlayerReady();
        partial void OnClientLeaveWorld();

        /// <summary>Lets real seconds pass in steps: the calendar moves on and every due tick listener and callback of both sides runs.</summary>
        public void Run(double realSeconds, double stepSeconds = 0.05)
        {
            long end = ElapsedMilliseconds + (long)(realSeconds * 1000);
            long step = Math.Max(1, (long)(stepSeconds * 1000));
            while (ElapsedMilliseconds < end)
            {
                long delta = Math.Min(step, end - ElapsedMilliseconds);
                ElapsedMilliseconds += delta;
                Calendar.TotalHours += delta * HostCalendar.HoursPerRealMillisecond;
                Server.Event.Tick();
                Client.Event.Tick();
            }
        }

        /// <summary>Lets game hours pass (a game hour is two real minutes).</summary>
        public void RunHours(double hours, double stepSeconds = 10) => Run(hours / HostCalendar.HoursPerRealMillisecond / 1000, stepSeconds);

        public void RunDays(double days, double stepSeconds = 60) => RunHours(days * Calendar.HoursPerDay, stepSeconds);

        // ---- what the player does ----

        public Block BlockAt(BlockPos pos) => Server.World.GetBlock(pos);

        /// <summary>Places a block directly, as world generation or a builder would.</summary>
        public Block SetBlock(string code, BlockPos pos)
        {
            var block = Server.World.GetBlock(new AssetLocation(code)) ?? throw new ArgumentException("No block " + code);
            Server.World.SetBlock(block.BlockId, pos);
            return block;
        }

        /// <summary>Puts a stack of the block or item with that code into the active hotbar slot.</summary>
        public ItemSlot Hold(string code, int quantity = 1)
        {
            var collectible = Server.World.ByCode.TryGetValue(new AssetLocation(code), out var c) ? c : throw new ArgumentException("No block or item " + code);
            var slot = Inventory.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(collectible, quantity);
            return slot;
        }

        /// <summary>A right click on a face of the block at pos: the block's interaction first, then the held item's, then placing a held block on that face.</summary>
        public bool Interact(BlockPos pos, BlockFacing face, bool shift = false, bool ctrl = false, Vec3d hitPosition = null)
        {
            var world = Server.World;
            var blockSel = new BlockSelection(pos.Copy(), face) { HitPosition = hitPosition ?? new Vec3d(0.5, 0.5, 0.5) };
            ServerPlayer.CurrentBlockSelection = ClientPlayer.CurrentBlockSelection = blockSel;
            ServerPlayer.Entity.Controls.ShiftKey = shift;
            ServerPlayer.Entity.Controls.CtrlKey = ctrl;
            try
            {
                if (world.GetBlock(pos).OnBlockInteractStart(world, ServerPlayer, blockSel)) return true;
                var slot = Inventory.ActiveHotbarSlot;
                if (slot.Empty) return false;
                var handling = EnumHandHandling.NotHandled;
                slot.Itemstack.Collectible.OnHeldInteractStart(slot, ServerPlayer.Entity, blockSel, null, true, ref handling);
                if (handling != EnumHandHandling.NotHandled) return true;
                if (slot.Itemstack?.Block is not Block held) return false;
                string failure = null;
                var placeSel = new BlockSelection(pos.AddCopy(face), face);
                if (!held.TryPlaceBlock(world, ServerPlayer, slot.Itemstack, placeSel, ref failure)) return false;
                slot.TakeOut(1);
                slot.MarkDirty();
                return true;
            }
            finally
            {
                ServerPlayer.Entity.Controls.ShiftKey = ServerPlayer.Entity.Controls.CtrlKey = false;
            }
        }

        /// <summary>The player breaks the block at pos.</summary>
        public void Break(BlockPos pos) => Server.World.BreakBlock(pos, ServerPlayer);

        /// <summary>The text the client shows when the player looks at the block at pos.</summary>
        public string BlockInfo(BlockPos pos) => Client.World.GetBlock(pos).GetPlacedBlockInfo(Client.World, pos, ClientPlayer);

        public void Dispose()
        {
            OnClientLeaveWorld();
            foreach (var api in new HostCoreApi[] { Server, Client })
                foreach (var system in api.ModLoader.Systems.AsEnumerable().Reverse()) system.Dispose();
        }
    }
}
