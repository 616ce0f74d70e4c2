/*
 * Builds the time HUD, connects it to the rift and room-indicator helpers and to the online player
 * count, and copies the mod settings into it. It also owns the hotkey that toggles the HUD and
 * saves that hotkey when the world is left. In the constructor, AssignModSettings runs after the
 * first Restart, and its own Restart swaps the tick listener and renders once with the real
 * settings before the dialog is opened. When settings change, they are copied into the dialog
 * again and the dialog is redrawn.
 */
using Vintagestory.API.Client;
using hudclock.src.busineslogic;
using hudclock.src.ModSettings;
using System;
using SharedLibrary;
using hudlock.src;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using hudclock.src.ui;

namespace hudclock.src.TimeDialog
{
    public class TimeDialogController : AbstractLoadSaveKeybinding
    {
        private readonly ICoreClientAPI clientAPI;
        private readonly ClockModSettingsController settingsController;
        private readonly RiftController riftController;
        private readonly RoomIndicatorClient roomIndicatorController;
        private readonly TimeDialog dialog;
        /// <summary>
        /// Name of the file where this dialog's hotkey binding is saved and loaded.
        /// </summary>
        private readonly string fileName = "hudclock.timedialog.json";

        public TimeDialogController(ICoreClientAPI clientAPI, bool isSingleplayer, ClockModSettingsController settingsController)
        {
            this.clientAPI = clientAPI;
            this.settingsController = settingsController;
            this.roomIndicatorController = new RoomIndicatorClient(clientAPI);
            dialog = new TimeDialog(clientAPI, this);
            dialog.IsMultiplayer = !isSingleplayer;
            riftController = new RiftController(clientAPI);
            // Assigning Lambda funcs to the dialog controller
            dialog.RiftCodeAnswer = () => riftController.CurrentRiftActivity;
            dialog.IsPlayerInRoom = () => roomIndicatorController.IsPlayerInRoom();
            dialog.GetRoomIcon = () => roomIndicatorController.GetRoomIcon();

            dialog.Restart();

            AssignModSettings();
            dialog.TryOpen();
            InitKeyBinding();
            // From this point, every settings change goes through SettingsUpdate, and leaving the
            // world saves the hotkey and releases resources.
            this.settingsController.SettingsUpdated += SettingsUpdate;
            clientAPI.Event.LeaveWorld += OnLeaveWorld;
        }

        /// <summary>
        /// Every flag is set before the final Restart, because Restart builds the row layout from
        /// these values.
        /// </summary>
        private void AssignModSettings()
        {
            dialog.IsRiftDisplayEnabled = isRiftDisplayEnabled();
            dialog.IsOnlinePlayersDisplayEnabled = settingsController.ModSettings.IsOnlinePlayersDisplayEnabled;
            dialog.ShowFahrenheit = settingsController.ModSettings.ShowTemperatureAsFahrenheit;
            dialog.WindDisplayState = settingsController.ModSettings.WindDisplayState;
            dialog.IsSeasonEnabled = settingsController.ModSettings.IsSeasonEnabled;
            dialog.IsTemperatureEnabled = settingsController.ModSettings.IsTemperatureEnabled;
            dialog.IsDateEnabled = settingsController.ModSettings.IsDateEnabled;
            dialog.IsTimeEnabled = settingsController.ModSettings.IsTimeEnabled;
            dialog.IsRoomIndicatorEnabled = settingsController.ModSettings.IsRoomIndicatorEnabled;
            dialog.DialogPosition = GetDialogAreaFromDisplayState(settingsController.ModSettings.HudDisplayState);
            dialog.TimeDisplayState = settingsController.ModSettings.TimeDisplayState;
            dialog.IsRealtimeEnabled = settingsController.ModSettings.IsRealtimeEnabled;
            dialog.Restart();
        }

        /// <summary>
        /// ALWAYS always shows the rift row. WORLD_CONFIG_DEPENDEND shows it only when the temporal
        /// rift mod is reported as enabled. Any other state hides it.
        /// </summary>
        private bool isRiftDisplayEnabled()
        {
            if (settingsController.ModSettings.RiftDisplayState != DialogDisplayStates.RiftDisplayState.ALWAYS)
            {
                if(riftController.IsTemporalRiftModEnabled)
                {
                    return settingsController.ModSettings.RiftDisplayState == DialogDisplayStates.RiftDisplayState.WORLD_CONFIG_DEPENDEND;
                }
                return false;
            }
            return true;
        }

        private EnumDialogArea GetDialogAreaFromDisplayState(DialogDisplayStates.HudDisplayState state)
        {
            // Maps the settings position to the game's dialog area. Any unmapped value falls back
            // to top left.
            return state switch
            {
                DialogDisplayStates.HudDisplayState.TOP_LEFT => EnumDialogArea.LeftTop,
                DialogDisplayStates.HudDisplayState.TOP_RIGHT => EnumDialogArea.RightTop,
                DialogDisplayStates.HudDisplayState.CENTER_TOP => EnumDialogArea.CenterTop,
                DialogDisplayStates.HudDisplayState.BOTTOM_LEFT => EnumDialogArea.LeftBottom,
                DialogDisplayStates.HudDisplayState.BOTTOM_RIGHT => EnumDialogArea.RightBottom,
                DialogDisplayStates.HudDisplayState.CENTER_BOTTOM => EnumDialogArea.CenterBottom,
                _ => EnumDialogArea.LeftTop,
            };
        }
        
        private void SettingsUpdate(object sender, EventArgs e)
        {
            AssignModSettings();
            // Draws once more right after the settings are applied.
            dialog.TickClient(0);
        }

        public int GetCurrentOnlinePlayers()
        {
            return clientAPI.World.AllOnlinePlayers.Length;
        }
        
        /// <summary>
        /// Uses the saved binding, or the default one when none is saved. The hotkey is registered
        /// under the dialog's toggle code, and OnLeaveWorld uses that same code to find the current
        /// mapping.
        /// </summary>
        private void InitKeyBinding()
        {
            KeyBindSave keyBindSave = LoadOrCreateKeyBinding(clientAPI, fileName, HUDClockMod.MOD_ID);
            clientAPI.Input.RegisterHotKey(dialog.ToggleKeyCombinationCode, Lang.Get(UiResources.KEYBIND_TIME_DIALOG_TITLE), (GlKeys)keyBindSave.KeyCode, HotkeyType.CharacterControls, keyBindSave.UseAlt, keyBindSave.UseCtrl, keyBindSave.UseShift);
            clientAPI.Input.SetHotKeyHandler(dialog.ToggleKeyCombinationCode, dialog.ToggleVisible);
        }

        private void OnLeaveWorld()
        {
            clientAPI.World.Logger.Debug($"TimeDialogController::onLeaveWorld");
            // Saves the mapping as it is now, so changes the player made in the controls menu are
            // kept for the next session.
            SaveKeyBindingToFile(clientAPI, clientAPI.Input.GetHotKeyByCode(dialog.ToggleKeyCombinationCode).CurrentMapping, fileName, HUDClockMod.MOD_ID);
            riftController.OnLeaveWorld();
            this.roomIndicatorController?.OnLeaveWorld();
            this.dialog.OnLeaveWorld();
        }

        /// <summary>
        /// Binding used when no saved binding file is found.
        /// </summary>
        protected override KeyBindSave DefaultKeyBinding()
        {
            KeyBindSave keyBindSave = new KeyBindSave();
            AssignBinding(keyBindSave, 103, false, true, false);
            return keyBindSave;
        }
    }
}
