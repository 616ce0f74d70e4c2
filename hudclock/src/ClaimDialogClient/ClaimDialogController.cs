/*
 * Keeps the claim-area dialog's visibility in step with the mod settings. The constructor hooks
 * the settings-updated event, creates the dialog and applies the current claim-display flag once,
 * and each later update applies the flag again.
 */
using System;
using hudclock.src.ModSettings;
using hudclock.src.ui;
using Vintagestory.API.Client;

namespace hudclock.src.ClaimDialogClient {
    internal class ClaimDialogController {
        private readonly ICoreClientAPI clientApi;
        private readonly ClockModSettingsController clockModSettingsController;
        private readonly ClaimAreaDialog claimAreaDialog;

        public ClaimDialogController(ICoreClientAPI clientApi, ClockModSettingsController clockModSettingsController) {
            this.clientApi = clientApi;
            this.clockModSettingsController = clockModSettingsController;

            this.clockModSettingsController.SettingsUpdated += SettingsUpdate;

            this.claimAreaDialog = new ClaimAreaDialog(clientApi);

            this.claimAreaDialog.WithShowClaimArea(clockModSettingsController.ModSettings.IsClaimDisplayEnabled);


        }

        /// <summary>
        /// The flag is reread from the shared settings object because the event arguments carry no
        /// data.
        /// </summary>
        private void SettingsUpdate(object sender, EventArgs e) {
            this.claimAreaDialog.WithShowClaimArea(clockModSettingsController.ModSettings.IsClaimDisplayEnabled);
        }
    }
}
