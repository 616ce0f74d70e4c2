/*
 * Loads the persisted settings object, shares it with other controllers and announces changes
 * through an event. The constructor must load settings before registering the hotkey, because the
 * hotkey's key and modifiers come from the loaded settings. It must also create the settings
 * dialog first, because the dialog's toggle code names the hotkey. Settings are written back to
 * the file only when the player leaves the world.
 */
using hudclock.src.ui;
using hudlock.src;
using SharedLibrary;
using System;
using Vintagestory.API.Client;

namespace hudclock.src.ModSettings {
    public class ClockModSettingsController {
        private ICoreClientAPI clientApi;
        private readonly string fileName = "mod.settings.json";
        public event EventHandler SettingsUpdated;
        private ModSettingsDialog dialog;

        public Settings ModSettings { get; set; }

        public ClockModSettingsController(ICoreClientAPI clientApi) {
            this.clientApi = clientApi;
            LoadSettings();

            this.clientApi.Event.LeaveWorld += SaveSettings;
            dialog = new ModSettingsDialog(clientApi, this);

            RegisterHotKey();
        }

        private void RegisterHotKey() {
            clientApi.Input.RegisterHotKey(dialog.ToggleKeyCombinationCode, Vintagestory.API.Config.Lang.Get(UiResources.CAPTION_OPEN_MOD_SETTINGS), (GlKeys)ModSettings.SettingsKeyBinding.KeyCode, HotkeyType.GUIOrOtherControls, ModSettings.SettingsKeyBinding.UseAlt, ModSettings.SettingsKeyBinding.UseCtrl, ModSettings.SettingsKeyBinding.UseShift);



            clientApi.Input.SetHotKeyHandler(dialog.ToggleKeyCombinationCode, dialog.ToggleVisible);
            
        }

        private void SaveSettings() {
            clientApi.SaveModDataFile(fileName, ModSettings, HUDClockMod.MOD_ID);
        }

        private void LoadSettings() {
            ModSettings = clientApi.LoadOrCreateModDataFile<Settings>(fileName, HUDClockMod.MOD_ID);
        }

        /// <summary>
        /// Callers raise this after changing ModSettings, and subscribers reread the shared object
        /// themselves.
        /// </summary>
        public virtual void OnSettingsUpdated() {
            SettingsUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
