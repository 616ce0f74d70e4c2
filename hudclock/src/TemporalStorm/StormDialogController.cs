/*
 * Drives the temporal storm dialog by building it, registering its toggle hotkey from a key
 * binding file and forwarding settings changes to it. UpdateTemporalStormData fills a shared
 * StormData object from the world config and, by reflection, from the game's temporal stability
 * system. On leaving the world, the controller saves the hotkey's current mapping and then lets
 * the dialog clean up.
 */
using hudclock.src.busineslogic;
using hudclock.src.ModSettings;
using hudclock.src.TimeDialog;
using hudclock.src.ui;
using hudlock.src;
using SharedLibrary;
using System;
using System.Dynamic;
using System.Reflection;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace hudclock.src.TemporalStorm {
    public class StormDialogController : AbstractLoadSaveKeybinding {
        private ICoreClientAPI clientApi;
        private readonly string fileName = "stormdialog.keybinding.json";

        public SystemTemporalStability temporalSystem {
            get;
            private set;
        }
        internal StormData StormData {
            get;
            private set;
        }

        private StormDialog dialog;

        public ClockModSettingsController SettingsController {
            get;
        }

        public StormDialogController(ICoreClientAPI clientApi, ClockModSettingsController settingsController) {
            this.clientApi = clientApi;
            SettingsController = settingsController;

            temporalSystem = clientApi.ModLoader.GetModSystem<SystemTemporalStability>();

            // The dialog must exist before InitKeyBinding runs, because that method uses its
            // toggle code to name and handle the hotkey.
            dialog = new StormDialog(clientApi, this)
                .Build();

            InitKeyBinding();

            SettingsController.SettingsUpdated += SettingsUpdate;
            // The current settings are pushed once so the dialog starts in sync before any update
            // event fires.
            dialog.UpdateSettings(SettingsController.ModSettings);
        }

        private void SettingsUpdate(object sender, EventArgs e) {
            dialog.UpdateSettings(SettingsController.ModSettings);
        }

        private void InitKeyBinding() {
            var keyBindingFromFile = LoadOrCreateKeyBinding(this.clientApi, fileName, HUDClockMod.MOD_ID);

            clientApi.Input.RegisterHotKey(dialog.ToggleKeyCombinationCode, Lang.Get(UiResources.KEYBIND_STORM_DIALOG_TITLE), (GlKeys)keyBindingFromFile.KeyCode, HotkeyType.GUIOrOtherControls, keyBindingFromFile.UseAlt, keyBindingFromFile.UseCtrl, keyBindingFromFile.UseShift);
            clientApi.Input.SetHotKeyHandler(dialog.ToggleKeyCombinationCode, dialog.ToggleVisible);

            clientApi.Event.LeaveWorld += OnLeaveWorld;
        }

        private void OnLeaveWorld() {
            // The hotkey's live mapping is saved, so a binding changed in game replaces the one
            // loaded at startup.
            SaveKeyBindingToFile(clientApi, clientApi.Input.GetHotKeyByCode(dialog.ToggleKeyCombinationCode).CurrentMapping, fileName, HUDClockMod.MOD_ID);
            dialog.OnLeaveWorld();
        }

        internal void UpdateTemporalStormData() {
            // The object is created on the first call and then updated in place, so readers keep
            // seeing the same instance.
            if(StormData == null) {
                StormData = new StormData();
            }

            StormData.StormEnabled = clientApi.World.Config.GetString("temporalStorms") != "off";

            // When storms are off, NowActive and DaysLeft keep their earlier values.
            if(StormData.StormEnabled) {
                // The storm state sits in a non-public instance field named data, so it is read by
                // reflection and then exposed as a dynamic object.
                var data = typeof(SystemTemporalStability).GetField("data", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(temporalSystem);

                dynamic dynamicData = data.ToDynamic();

                double nextStormTotalDays = (double)dynamicData.nextStormTotalDays;

                StormData.NowActive = (bool)dynamicData.nowStormActive;
                // For example, a next storm at 12.5 total days and a calendar at 10.25 give 2.25
                // days left.
                StormData.DaysLeft = nextStormTotalDays - clientApi.World.Calendar.TotalDays;
            }
           
        }

        protected override KeyBindSave DefaultKeyBinding() {
            KeyBindSave keyBindSave = new KeyBindSave();

            AssignBinding(keyBindSave, 91, false, true, false);

            return keyBindSave;
        }
    }
}
