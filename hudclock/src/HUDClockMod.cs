/*
 * Client-side entry point of the mod. On client start it keeps the client API, logs that it is
 * loading, and subscribes to the player-ready and left-world events. When the player is first
 * ready, it builds one settings controller and passes it to the time, storm and claim controllers.
 */
using hudclock.src.ClaimDialogClient;
using hudclock.src.ModSettings;
using hudclock.src.TemporalStorm;
using hudclock.src.TimeDialog;
using SharedLibrary.vsnetwork;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace hudlock.src;

internal class HUDClockMod : ModSystem
{
    // Mod-ID für access
    public static readonly string MOD_ID = "hudclock";

    private ClockModSettingsController settingsController;
    private ICoreClientAPI? clientApi;

    public override void StartClientSide(ICoreClientAPI api)
    {
        base.StartClientSide(api);
        clientApi = api;

        clientApi.Event.IsPlayerReady += PlayerReady;
        api.World.Logger.Notification("HUD Clock Mod v3.4.1 loading");

        api.Event.LeftWorld += OnWorldLeft;
    }

    private void OnWorldLeft()
    {

    }

    private bool PlayerReady(ref EnumHandling handling)
    {
        // Kontroller erstellen, wenn noch nicht existent
        if (settingsController == null)
        {
            this.settingsController = new ClockModSettingsController(clientApi!);

            // The time controller also gets the single-player flag from the client API.
            _ = new TimeDialogController(clientApi!, clientApi!.IsSinglePlayer, settingsController);

            _ = new StormDialogController(clientApi!, settingsController);

            _ = new ClaimDialogController(clientApi!, settingsController);
        }
        return true;
    }
}
