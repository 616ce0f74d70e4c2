// The stand-in host (not the game): what the HUD clock needs of it: the client's GUI and hotkeys, its ready and
// leave-world events, the world seed, land claims, the temporal storm and the rift activity.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Vintagestory.Host
{
    public partial class GameHost
    {
        public int Seed { get; set; } = 123456789;
        public HostLandClaims LandClaims { get; } = new();

        partial void OnClientPlayerReady() => Client.Event.TriggerPlayerReady();

        partial void OnClientLeaveWorld() => Client.Event.TriggerLeaveWorld();

        /// <summary>The player presses a key combination: every hotkey mapped to it runs its handler.</summary>
        public bool PressKey(int keyCode, bool alt = false, bool ctrl = false, bool shift = false)
        {
            bool handled = false;
            foreach (var hotkey in Client.Input.HotKeys.Values.ToList())
            {
                if (hotkey.CurrentMapping.Matches(keyCode, alt, ctrl, shift) && hotkey.Handler != null)
                {
                    handled |= hotkey.Handler(hotkey.CurrentMapping);
                }
            }
            return handled;
        }

        /// <summary>The player maps a hotkey to another key combination in the controls settings.</summary>
        public void RebindKey(string hotkeyCode, int keyCode, bool alt = false, bool ctrl = false, bool shift = false) =>
            Client.Input.HotKeys[hotkeyCode].CurrentMapping = new KeyCombination { KeyCode = keyCode, Alt = alt, Ctrl = ctrl, Shift = shift };

        /// <summary>The dialog with that code if it is open on the client, else null.</summary>
        public GuiDialog OpenDialog(string code) => Client.Gui.OpenedGuis.FirstOrDefault(d => d.ToggleKeyCombinationCode == code);

        /// <summary>The texts an open dialog shows, or nothing when it is closed.</summary>
        public string[] DialogTexts(string code) => OpenDialog(code)?.SingleComposer?.Texts.ToArray() ?? Array.Empty<string>();

        /// <summary>Sets the temporal stability system's storm data on both sides.</summary>
        public void SetTemporalStorm(double nextStormTotalDays, bool nowActive)
        {
            foreach (var api in new HostCoreApi[] { Server, Client })
            {
                var data = api.ModLoader.GetModSystem<SystemTemporalStability>().StormData;
                data.nextStormTotalDays = nextStormTotalDays;
                data.nowStormActive = nowActive;
            }
        }

        /// <summary>Sets the rift weather's current activity pattern on both sides.</summary>
        public void SetRiftActivity(string code)
        {
            foreach (var api in new HostCoreApi[] { Server, Client })
                api.ModLoader.GetModSystem<ModSystemRiftWeather>().CurrentPattern = new RiftActivityPattern { Code = code };
        }
    }

    /// <summary>The land claims of the world, as the host declares them.</summary>
    public class HostLandClaims : ILandClaimAPI
    {
        public List<LandClaim> All { get; } = new();

        public LandClaim Add(string owner, Cuboidi area)
        {
            var claim = new LandClaim { LastKnownOwnerName = owner, Areas = { area } };
            All.Add(claim);
            return claim;
        }

        public LandClaim[] Get(BlockPos pos) => All.Where(c => c.PositionInside(pos)).ToArray();
    }

    public partial class ClientCoreApi
    {
        public GuiAPI Gui { get; } = new();
        public HostInputApi Input { get; } = new();

        IInputAPI ICoreClientAPI.Input => Input;
    }

    /// <summary>The hotkeys the client's mods registered, by code.</summary>
    public class HostInputApi : IInputAPI
    {
        public Dictionary<string, HotKey> HotKeys { get; } = new();

        public void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.CharacterControls, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false)
        {
            var mapping = new KeyCombination { KeyCode = (int)key, Alt = altPressed, Ctrl = ctrlPressed, Shift = shiftPressed };
            HotKeys[hotkeyCode] = new HotKey { Code = hotkeyCode, Name = name, KeyCombinationType = type, DefaultMapping = mapping, CurrentMapping = mapping };
        }

        public void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler) => HotKeys[hotkeyCode].Handler = handler;

        public HotKey GetHotKeyByCode(string toggleKeyCombinationCode) => HotKeys.TryGetValue(toggleKeyCombinationCode, out var hotkey) ? hotkey : null;
    }

    public partial class HostEventApi
    {
        public event IsPlayerReadyDelegate IsPlayerReady;
        public event Action LeaveWorld;
        public event Action LeftWorld;

        internal void TriggerPlayerReady()
        {
            if (IsPlayerReady == null) return;
            foreach (IsPlayerReadyDelegate handler in IsPlayerReady.GetInvocationList())
            {
                var handling = EnumHandling.PassThrough;
                handler(ref handling);
            }
        }

        internal void TriggerLeaveWorld()
        {
            LeaveWorld?.Invoke();
            LeftWorld?.Invoke();
        }
    }

    public partial class HostWorld
    {
        public int Seed => host.Seed;
        public ILandClaimAPI Claims => host.LandClaims;

        public void SearchBlocks(BlockPos minPos, BlockPos maxPos, ActionConsumable<Block, BlockPos> onBlock, Action<int, int, int> onChunkMissing = null)
        {
            for (int x = minPos.X; x <= maxPos.X; x++)
                for (int y = minPos.Y; y <= maxPos.Y; y++)
                    for (int z = minPos.Z; z <= maxPos.Z; z++)
                    {
                        var pos = new BlockPos(x, y, z, minPos.dimension);
                        if (!onBlock(GetBlock(pos), pos)) return;
                    }
        }
    }

    public partial class HostCalendar
    {
        public EnumMonth MonthName => (EnumMonth)(Month - 1);
    }
}
