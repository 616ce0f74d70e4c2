/*
 * Defines the display modes and the options object that the settings controller loads from a JSON
 * mod data file and saves back to it. Each property initializer gives the value used when a fresh
 * settings object is created.
 */
using SharedLibrary;

namespace hudclock.src.ModSettings {

    /// <summary>
    /// Only groups the enums and holds no state.
    /// </summary>
    public class DialogDisplayStates {
        public enum TimeDisplayState {
            TWELVE_HOUR,
            TWENTYFOUR_HOUR
        }

        public enum HudDisplayState {
            TOP_LEFT,  
            TOP_RIGHT,
            CENTER_TOP,
            BOTTOM_LEFT,
            BOTTOM_RIGHT,
            CENTER_BOTTOM
        }

        public enum WindDisplayState {
            TEXT,
            PERCENT,
            NEVER
        }

        public enum StormDialogDisplayState {
            ALWAYS,
            TRIGGER_ONLY,
            NEVER

        }

        public enum RiftDisplayState {
            ALWAYS,
            WORLD_CONFIG_DEPENDEND,
            NEVER
        }
    }

    public class Settings {
        /// <summary>
        /// With no initializer this takes the enum's zero value, TEXT, while the other enum
        /// settings set their defaults explicitly.
        /// </summary>
        public DialogDisplayStates.WindDisplayState WindDisplayState { get; set; }
        public DialogDisplayStates.StormDialogDisplayState ShowStormDialogState { get; set; } = DialogDisplayStates.StormDialogDisplayState.TRIGGER_ONLY;

        public bool IsRoomIndicatorEnabled { get; set; } = true;

        public bool IsSeasonEnabled { get; set; } = true;

        public bool IsTemperatureEnabled { get; set; } = true;

        public bool IsDateEnabled { get; set; } = true;

        public bool IsTimeEnabled { get; set; } = true;

        public DialogDisplayStates.RiftDisplayState RiftDisplayState { get; set; } = DialogDisplayStates.RiftDisplayState.WORLD_CONFIG_DEPENDEND;

        public DialogDisplayStates.HudDisplayState HudDisplayState { get; set; } = DialogDisplayStates.HudDisplayState.TOP_LEFT;

        public bool ShowTemperatureAsFahrenheit { get; set; }

        /// <summary>
        /// Defaults to false, so claim display starts off unless saved settings turn it on.
        /// </summary>
        public bool IsClaimDisplayEnabled { get; set; }
        public bool IsOnlinePlayersDisplayEnabled { get; set; } = true;
        public DialogDisplayStates.TimeDisplayState TimeDisplayState { get; set; } = DialogDisplayStates.TimeDisplayState.TWENTYFOUR_HOUR;

        public bool IsRealtimeEnabled { get; set; } = false;

        /// <summary>
        /// The settings controller casts KeyCode to a key and passes the modifier flags when it
        /// registers the settings-dialog hotkey.
        /// </summary>
        public KeyBindSave SettingsKeyBinding { get; set; } = new KeyBindSave(97, false, false, true);
    }
}
