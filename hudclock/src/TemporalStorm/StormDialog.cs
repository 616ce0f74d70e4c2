/*
 * Shows a one-line HUD panel with a storm icon and how long until the next temporal storm. Build
 * loads the icon and registers a tick; each tick, hotkey toggle or settings change runs Refresh,
 * which has the controller update its StormData, decides from the display state and the hotkey
 * flag whether the panel shows, and either recomposes and opens it or closes it. OnLeaveWorld
 * undoes Build: it unregisters the tick, disposes the icon and closes the panel.
 */
using Cairo;
using hudclock.src.ModSettings;
using hudclock.src.ui;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using static hudclock.src.ModSettings.DialogDisplayStates;

namespace hudclock.src.TemporalStorm {
    /// <summary>
    /// HUD line with the storm icon that tells how far the next temporal storm is, refreshed from
    /// <see cref="StormDialogController.UpdateTemporalStormData"/>. Settings.ShowStormDialogState decides when it shows:
    /// ALWAYS, TRIGGER_ONLY (only while a storm approaches or rages) or NEVER. Its hotkey hides and shows it on top of that.
    /// </summary>
    public class StormDialog : HudElement {
        /// <summary>
        /// A storm that comes in less than this many days counts as approaching ("near").
        /// </summary>
        public const double APPROACHING_DAYS_LEFT = 0.5;

        /// <summary>
        /// Tick period in milliseconds, so the countdown text changes at most once per second.
        /// </summary>
        private const int REFRESH_INTERVAL_MS = 1000;

        public override string ToggleKeyCombinationCode => "stormDialog";

        private readonly StormDialogController controller;
        /// <summary>
        /// Holds until UpdateSettings first passes the player's setting.
        /// </summary>
        private StormDialogDisplayState displayState = StormDialogDisplayState.TRIGGER_ONLY;
        /// <summary>
        /// Flipped by the hotkey; when set, the panel stays closed whatever the display state,
        /// ALWAYS included.
        /// </summary>
        private bool hiddenByHotkey;
        /// <summary>
        /// Kept so OnLeaveWorld can unregister the listener that Build added.
        /// </summary>
        private long tickListenerId;
        private BitmapRef stormIcon;

        public StormDialog(ICoreClientAPI capi, StormDialogController controller) : base(capi) {
            this.controller = controller;
        }

        public StormDialog Build() {
            stormIcon = capi.Assets.Get(new AssetLocation(UiResources.IMAGE_HUD_STORM_ICON)).ToBitmap(capi);
            tickListenerId = capi.Event.RegisterGameTickListener(Refresh, REFRESH_INTERVAL_MS);
            return this;
        }

        /// <summary>
        /// Refreshes at once so the toggle shows without waiting for the next tick; returning true
        /// marks the key press as handled.
        /// </summary>
        public bool ToggleVisible(KeyCombination keyCombination) {
            hiddenByHotkey = !hiddenByHotkey;
            Refresh(0);
            return true;
        }

        public void UpdateSettings(Settings settings) {
            displayState = settings.ShowStormDialogState;
            Refresh(0);
        }

        private void Refresh(float dt) {
            controller.UpdateTemporalStormData();
            StormData data = controller.StormData;

            // Example: storm enabled, not active, DaysLeft 0.3 gives true; DaysLeft 0.7 gives
            // false, so TRIGGER_ONLY closes the panel.
            bool triggered = data.StormEnabled && (data.NowActive || data.DaysLeft < APPROACHING_DAYS_LEFT);
            bool show = displayState == StormDialogDisplayState.ALWAYS
                || (displayState == StormDialogDisplayState.TRIGGER_ONLY && triggered);

            if (!show || hiddenByHotkey) {
                if (IsOpened()) {
                    TryClose();
                }
                return;
            }

            // The composer is rebuilt on every refresh while shown, even when the text is
            // unchanged.
            Compose(GetStormText(data));
            if (!IsOpened()) {
                TryOpen();
            }
        }

        private string GetStormText(StormData data) {
            // Checked in this order, so a disabled storm gives the deactivated text; since
            // triggered needs StormEnabled, only ALWAYS shows it.
            if (!data.StormEnabled) {
                return Lang.Get(UiResources.CAPTION_STORM_DEACTIVATED);
            }
            if (data.NowActive) {
                return Lang.Get(UiResources.CAPTION_STORM_ACTIVE);
            }
            if (data.DaysLeft < APPROACHING_DAYS_LEFT) {
                return Lang.Get(UiResources.CAPTION_STORM_APPROACHING);
            }
            // Truncated, not rounded. Example: DaysLeft 1.5625 with 24 hours per day gives 1 day,
            // 13.5 hours, so 13 hours and 30 minutes.
            int days = (int)data.DaysLeft;
            double hours = (data.DaysLeft - days) * capi.World.Calendar.HoursPerDay;
            int minutes = (int)((hours - (int)hours) * 60);
            return Lang.Get(UiResources.CAPTION_STORM_FAR_AWAY, days, (int)hours, minutes);
        }

        private void Compose(string text) {
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterTop)
                .WithFixedAlignmentOffset(0, GuiStyle.DialogToScreenPadding);
            ElementBounds iconBounds = ElementBounds.Fixed(0, 0, 32, 32);
            // The text starts 8 px right of the 32 px icon and 8 px down.
            ElementBounds textBounds = ElementBounds.Fixed(40, 8, 360, 20);
            ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(5);
            // The background grows to cover the icon and the text, plus its 5 px padding.
            bgBounds.BothSizing = ElementSizing.FitToChildren;
            bgBounds.WithChildren(iconBounds, textBounds);

            SingleComposer = capi.Gui.CreateCompo(ToggleKeyCombinationCode, dialogBounds)
                .AddShadedDialogBG(bgBounds, false, 0, 0.75f)
                .AddStaticCustomDraw(iconBounds, OnDrawIcon)
                .AddStaticText(text, CairoFont.WhiteSmallText(), textBounds, "stormText")
                .Compose();
        }

        private void OnDrawIcon(Context ctx, ImageSurface surface, ElementBounds currentBounds) {
            // The icon is null after OnLeaveWorld, so a draw then does nothing.
            if (stormIcon == null) {
                return;
            }
            surface.Image(stormIcon, (int)currentBounds.drawX, (int)currentBounds.drawY, (int)currentBounds.InnerWidth, (int)currentBounds.InnerHeight);
        }

        /// <summary>
        /// Pairs with Build; once this runs, Refresh no longer ticks.
        /// </summary>
        internal void OnLeaveWorld() {
            capi.Event.UnregisterGameTickListener(tickListenerId);
            stormIcon?.Dispose();
            stormIcon = null;
            if (IsOpened()) {
                TryClose();
            }
        }
    }
}
