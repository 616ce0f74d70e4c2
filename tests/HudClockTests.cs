/*
 * Exercises the HUD clock mod inside a GameHost. Each test starts a game on a fresh temporary data
 * folder and sets world state: calendar, climate, wind, rooms, rift activity, storms and land
 * claims. It then joins a player, runs simulated seconds, and asserts on dialog texts, drawn
 * textures, bounds and saved files. Join records every started game in games so that Dispose tears
 * all of them down, and Leave disposes one early so that a second Join on the same data path reads
 * what the first one saved. ChangeSettings opens the settings dialog, applies changes to its
 * composer and closes it again, and only then does the clock show the new settings.
 */
using System.Text.RegularExpressions;
using hudclock.src.busineslogic;
using SharedLibrary;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.Host;
using Xunit;

namespace Tests
{
    /// <summary>The HUD clock (001) in the host: clock, settings, storm and claim HUDs, and its library calls.</summary>
    public class HudClockTests : IDisposable
    {
        /// <summary>
        /// Dialog codes passed to OpenDialog and DialogTexts; OpenDialog returns null while the
        /// dialog with that code is closed.
        /// </summary>
        private const string Clock = "TimeDialog", Storm = "stormDialog", Claim = "ClaimedAreaHud";
        /// <summary>
        /// One folder per test instance, reused by every Join in the same test, so key bindings and
        /// settings saved by a left game are loaded by the next one.
        /// </summary>
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "vsmods-tests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Games still running; Leave removes a game from here before disposing it, so Dispose
        /// never disposes it a second time.
        /// </summary>
        private readonly List<GameHost> games = new();

        public void Dispose()
        {
            foreach (var game in games) game.Dispose();
        }

        /// <summary>Starts the game on the HUD clock (on this test's data folder); the player joins after setup.</summary>
        private GameHost Join(Action<GameHost> setup = null)
        {
            var game = GameHost.Start(dataPath, GameHost.ModFolder("hudclock"));
            games.Add(game);
            game.Calendar.TotalHours = 36 * 24 + 14.5; // 1. May, 14:30
            // Setup runs before JoinPlayer, so world config, calendar and single-player changes
            // are already in place when the player's client builds its HUDs.
            setup?.Invoke(game);
            game.JoinPlayer();
            return game;
        }

        private void Leave(GameHost game)
        {
            // Removing first keeps Dispose from touching a game that is already disposed.
            games.Remove(game);
            game.Dispose();
        }

        /// <summary>Opens the settings dialog with its hotkey, changes it, closes it with the hotkey.</summary>
        private static void ChangeSettings(GameHost game, Action<GuiComposer> change)
        {
            // The same hotkey both opens and closes the settings dialog; the changes reach the
            // clock only after this second press closes it.
            game.PressKey(97, shift: true);
            change(game.OpenDialog("modSettingsDialog").SingleComposer);
            game.PressKey(97, shift: true);
        }

        /// <summary>
        /// Picks a dropdown entry by its value, such as TWELVE_HOUR, not by its shown name.
        /// </summary>
        private static void Select(GuiComposer settings, string dropdown, string value) => settings.GetDropDown(dropdown).Select(value);

        [Fact]
        public void ClockShowsTheWorldRedrawsEveryTwoAndAHalfSecondsAndToggles()
        {
            // In multiplayer the clock adds a "Players online" line, which the other tests'
            // expected texts lack.
            var game = Join(g => g.IsSinglePlayer = false);
            Assert.Equal(new[] { "Spring, 20.0 °C", "1. May 0 14:30", "Wind: Moderate breeze", "Rift activity: Calm", "Players online: 1" }, game.DialogTexts(Clock));
            var drawn = game.OpenDialog(Clock).SingleComposer.Drawn.ToList();
            Assert.Single(drawn);
            Assert.StartsWith("hudclock:textures/hud/spring-large.png", drawn[0]);

            // Adds 658 hours to the starting time.
            game.Calendar.TotalHours += 10 + 3 * 24 * 9; // 2. August, 00:30
            game.Climate.Temperature = -5;
            // The horizontal wind strength is sqrt(0.3² + 0.44²) ≈ 0.53, which the clock names
            // "Near gale".
            game.Wind = new Vec3d(0.3, 0, 0.44);
            game.SetRiftActivity("high");
            // A closed room with no exits around the player at the origin makes the clock draw a
            // room icon after the season icon.
            game.Rooms.Add(new Room { Location = new Cuboidi(-3, -1, -3, 3, 3, 3), ExitCount = 0 });
            // At 2.4 s the clock still shows the old texts, because it redraws only every 2.5 s;
            // the next 0.1 s crosses that mark, and the shown minute has moved from 00:30 to 00:31
            // in the meantime.
            game.Run(2.4);
            Assert.Equal("1. May 0 14:30", game.DialogTexts(Clock)[1]);
            game.Run(0.1);
            Assert.Equal(new[] { "Summer, -5.0 °C", "2. August 0 00:31", "Wind: Near gale", "Rift activity: High", "Players online: 1" }, game.DialogTexts(Clock));
            drawn = game.OpenDialog(Clock).SingleComposer.Drawn.ToList();
            Assert.Equal(2, drawn.Count);
            Assert.StartsWith("hudclock:textures/hud/summer-large.png", drawn[0]);
            Assert.StartsWith("hudclock:textures/hud/room-large.png", drawn[1]);

            // Moving to x = z = 10 leaves the room (−3..3), so the next redraw drops the room
            // icon.
            game.ClientPlayer.Entity.Pos.SetPos(10, 0, 10);
            game.Run(2.5);
            Assert.Single(game.OpenDialog(Clock).SingleComposer.Drawn);

            // The clock's toggle hotkey closes the dialog, and DialogTexts of a closed dialog is
            // empty; a second press reopens it with all five lines.
            game.PressKey(103, ctrl: true);
            Assert.Empty(game.DialogTexts(Clock));
            game.PressKey(103, ctrl: true);
            Assert.Equal(5, game.DialogTexts(Clock).Length);
        }

        [Fact]
        public void SettingsDialogChangesTheClockOnCloseAndComesBackWithAReboundKeyAfterLeaving()
        {
            var game = Join();
            game.PressKey(97, shift: true);
            var settings = game.OpenDialog("modSettingsDialog").SingleComposer;
            Assert.Equal("HUD Clock settings", settings.Texts.First());
            Assert.True(settings.GetSwitch("ToggleSeason").On);
            Assert.False(settings.GetSwitch("ToggleFahrenheit").On);
            Assert.Equal("TWENTYFOUR_HOUR", settings.GetDropDown("ToggleTimeDisplayState").SelectedValue);
            Assert.Equal("24 hours", settings.GetDropDown("ToggleTimeDisplayState").Names[1]);

            settings.GetSwitch("ToggleFahrenheit").Toggle();
            Select(settings, "ToggleTimeDisplayState", "TWELVE_HOUR");
            Select(settings, "ToggleShowWindDisplay", "PERCENT");
            Select(settings, "HUDPositionDropdown", "BOTTOM_RIGHT");
            settings.GetSwitch("ToggleShowRealtime").Toggle();
            // While the settings dialog is still open, the clock keeps Celsius even though
            // Fahrenheit is already switched on.
            Assert.Equal("Spring, 20.0 °C", game.DialogTexts(Clock)[0]);
            // Closing through the title bar works like the hotkey: the dialog closes and the clock
            // takes the new settings.
            settings.Elements.OfType<GuiElementDialogTitleBar>().Single().Close();

            Assert.Null(game.OpenDialog("modSettingsDialog"));
            var lines = game.DialogTexts(Clock).ToList();
            // The real-time line follows the wall clock, so only its 12-hour form is checked
            // before it is removed from the comparison.
            Assert.Matches(@"^Real time: \d\d:\d\d (AM|PM)$", lines[2]);
            lines.RemoveAt(2);
            // 20.0 °C becomes 20 × 9/5 + 32 = 68.0 °F, and 14:30 becomes 02:30 PM in the 12-hour
            // format.
            Assert.Equal(new[] { "Spring, 68.0 °F", "1. May 0 02:30 PM", "Wind: 20%", "Rift activity: Calm" }, lines);
            Assert.Equal(EnumDialogArea.RightBottom, game.OpenDialog(Clock).SingleComposer.Bounds.Alignment);
            // Rebinding and then leaving saves the new key to the data folder, which the next Join
            // reads.
            game.RebindKey(Clock, 104, ctrl: true);
            Leave(game);

            // Starting at 00:15 checks that the saved 12-hour setting shows midnight as "12:15 AM"
            // after rejoining.
            game = Join(g => g.Calendar.TotalHours = 36 * 24 + 0.25);
            Assert.Equal(new[] { "Spring, 68.0 °F", "1. May 0 12:15 AM" }, game.DialogTexts(Clock).Take(2));
            Assert.Equal(EnumDialogArea.RightBottom, game.OpenDialog(Clock).SingleComposer.Bounds.Alignment);
            // The old key no longer toggles the clock; only the rebound one closes it.
            game.PressKey(103, ctrl: true);
            Assert.NotNull(game.OpenDialog(Clock));
            game.PressKey(104, ctrl: true);
            Assert.Null(game.OpenDialog(Clock));
        }

        [Fact]
        public void ClockIsEmptyWhenEveryLineIsOff()
        {
            // Storms are switched off for this world.
            var game = Join(g => g.WorldConfig.SetString("temporalStorms", "off"));
            game.Rooms.Add(new Room { Location = new Cuboidi(-3, -1, -3, 3, 3, 3), ExitCount = 0 });
            ChangeSettings(game, settings =>
            {
                foreach (var key in new[] { "ToggleSeason", "ToggleTemperature", "ToggleDateEnabled", "ToggleTimeEnabled", "ToggleRoomIndicator" })
                    settings.GetSwitch(key).Toggle();
                Select(settings, "ToggleShowWindDisplay", "NEVER");
                Select(settings, "ToggleShowRiftDisplay", "NEVER");
            });
            // With every line and the room indicator off, the clock shows no text and draws no
            // icon, although the player stands in a closed room.
            Assert.Empty(game.DialogTexts(Clock));
            Assert.Empty(game.OpenDialog(Clock).SingleComposer.Drawn);

            // The room indicator alone draws its icon without adding any text line.
            ChangeSettings(game, settings => settings.GetSwitch("ToggleRoomIndicator").Toggle());
            Assert.Empty(game.DialogTexts(Clock));
            Assert.StartsWith("hudclock:textures/hud/room-large.png", Assert.Single(game.OpenDialog(Clock).SingleComposer.Drawn));

            // the season and the date, while the client has no calendar yet
            ChangeSettings(game, settings =>
            {
                settings.GetSwitch("ToggleSeason").Toggle();
                settings.GetSwitch("ToggleDateEnabled").Toggle();
            });
            // Without a calendar, the enabled season and date lines still render after the next
            // 2.5 s redraw, each as an empty string.
            game.Client.World.Calendar = null;
            game.Run(2.5);
            Assert.Equal(new[] { "", "" }, game.DialogTexts(Clock));
        }

        /// <summary>
        /// ALWAYS shows the rift line even when the world has rifts off, WORLD_CONFIG_DEPENDEND
        /// follows the world config, and NEVER hides it even when rifts are on.
        /// </summary>
        [Theory]
        [InlineData("ALWAYS", "off", true)]
        [InlineData("WORLD_CONFIG_DEPENDEND", "off", false)]
        [InlineData("WORLD_CONFIG_DEPENDEND", "on", true)]
        [InlineData("NEVER", "on", false)]
        public void RiftLineFollowsItsDisplayStateAndTheWorldConfig(string state, string temporalRifts, bool shown)
        {
            var game = Join(g => g.WorldConfig.SetString("temporalRifts", temporalRifts));
            game.SetRiftActivity("veryhigh");
            ChangeSettings(game, settings => Select(settings, "ToggleShowRiftDisplay", state));
            Assert.Equal(shown, game.DialogTexts(Clock).Contains("Rift activity: Very high"));
        }

        [Fact]
        public void StormHudShowsFarApproachingAndRagingStormsByItsDisplayState()
        {
            var game = Join();
            // A storm 2.26 days away is too far off for the default display state to show the HUD.
            game.SetTemporalStorm(game.Calendar.TotalDays + 2.26, false);
            game.Run(1);
            Assert.Null(game.OpenDialog(Storm)); // TRIGGER_ONLY by default

            // A storm a quarter day away counts as approaching and opens the storm HUD with its
            // icon.
            game.SetTemporalStorm(game.Calendar.TotalDays + 0.25, false);
            game.Run(1);
            Assert.Equal(new[] { "A temporal storm is approaching" }, game.DialogTexts(Storm));
            Assert.StartsWith("hudclock:textures/hud/tempstorm-large.png", Assert.Single(game.OpenDialog(Storm).SingleComposer.Drawn));

            game.SetTemporalStorm(game.Calendar.TotalDays + 2.26, false);
            ChangeSettings(game, settings => Select(settings, "ToggleStormDialogState", "ALWAYS"));
            // Switching to ALWAYS takes effect as the settings close. 2.26 days is 2 days and 0.26
            // × 24 = 6.24 hours, and 0.24 × 60 = 14.4 minutes, which shows as 14.
            Assert.Equal(new[] { "Next temporal storm in 2 days, 6 hours and 14 minutes" }, game.DialogTexts(Storm));

            // A storm that began 0.1 days ago and is active is shown as raging.
            game.SetTemporalStorm(game.Calendar.TotalDays - 0.1, true);
            game.Run(1);
            Assert.Equal(new[] { "A temporal storm is raging" }, game.DialogTexts(Storm));

            // The storm HUD's hotkey hides it and shows it again.
            game.PressKey(91, ctrl: true);
            Assert.Null(game.OpenDialog(Storm));
            game.PressKey(91, ctrl: true);
            Assert.NotNull(game.OpenDialog(Storm));

            ChangeSettings(game, settings => Select(settings, "ToggleStormDialogState", "NEVER"));
            Assert.Null(game.OpenDialog(Storm));

            // After rebinding, leaving writes the binding to its own JSON file under the mod
            // config folder, with the key code followed by the alt flag.
            game.RebindKey(Storm, 92, alt: true);
            Leave(game);
            string saved = File.ReadAllText(Path.Combine(GamePaths.ModConfig, "hudclock", "stormdialog.keybinding.json"));
            Assert.Matches(new Regex("\"KeyCode\": 92,\\s*\"UseAlt\": true"), saved);
        }

        [Fact]
        public void StormHudSaysStormsAreOffOnlyWhenShownAlways()
        {
            var game = Join(g => g.WorldConfig.SetString("temporalStorms", "off"));
            // An active storm stays hidden under the default display state when the world has
            // storms off; only ALWAYS shows the deactivated message.
            game.SetTemporalStorm(game.Calendar.TotalDays - 0.1, true);
            game.Run(1);
            Assert.Null(game.OpenDialog(Storm));
            ChangeSettings(game, settings => Select(settings, "ToggleStormDialogState", "ALWAYS"));
            Assert.Equal(new[] { "Temporal storms are deactivated" }, game.DialogTexts(Storm));
        }

        [Fact]
        public void ClaimHudShowsTheOwnerInsideAClaimBelowTheClockWhileEnabled()
        {
            var game = Join();
            game.LandClaims.Add("Alice", new Cuboidi(-5, -5, -5, 5, 5, 5));
            // Waiting 3.5 s lets the claim check run, but the claim HUD stays hidden because its
            // setting is off by default.
            game.Run(3.5);
            Assert.Null(game.OpenDialog(Claim));

            ChangeSettings(game, settings =>
            {
                settings.GetSwitch("ToggleShowClaimedArea").Toggle();
                Select(settings, "HUDPositionDropdown", "TOP_RIGHT");
            });
            Assert.Equal(new[] { "Claimed by Alice" }, game.DialogTexts(Claim));
            // One more short run lets the layout settle. The claim HUD's vertical offset must then
            // equal the clock's bottom edge plus the dialog padding, so it sits right below the
            // clock.
            game.Run(0.2);
            var clock = game.OpenDialog(Clock).SingleComposer.Bounds;
            Assert.True(clock.OuterHeight > 0);
            Assert.Equal(clock.absY + clock.OuterHeight + GuiStyle.DialogToScreenPadding, game.OpenDialog(Claim).SingleComposer.Bounds.absOffsetY);

            // At x = z = 20 the player is outside the claim (−5..5); within 3 s the HUD hides, and
            // returning to the origin shows it again.
            game.ClientPlayer.Entity.Pos.SetPos(20, 0, 20);
            game.Run(3);
            Assert.Null(game.OpenDialog(Claim));
            game.ClientPlayer.Entity.Pos.SetPos(0, 0, 0);
            game.Run(3);
            Assert.NotNull(game.OpenDialog(Claim));

            // Turning the setting off hides the HUD at once, and later claim checks do not bring
            // it back while the player stays inside.
            ChangeSettings(game, settings => settings.GetSwitch("ToggleShowClaimedArea").Toggle());
            Assert.Null(game.OpenDialog(Claim));
            game.Run(3.5);
            Assert.Null(game.OpenDialog(Claim));
        }

        [Fact]
        public void LibraryWritesPatchesAndModDataUnderTheDataPathAndLogsRawText()
        {
            var game = Join();
            ICoreAPI api = game.Client;
            // The patch lines are written one per line into a ModData subfolder of the game's data
            // path.
            new PatchWriter().CreatePatchFile("patch.json", new List<string> { "[", "]" }, api);
            Assert.Equal(new[] { "[", "]" }, File.ReadAllLines(Path.Combine(GamePaths.DataPath, "ModData", "123456789", "patch.json")));

            // A missing file is created and loaded with default values, so KeyCode is 0.
            Assert.Equal(0, api.LoadOrCreateModDataFile<KeyBindSave>("keys.json", "mymod", true).KeyCode);
            string file = Path.Combine(GamePaths.ModConfig, "mymod", "123456789", "keys.json");
            Assert.True(File.Exists(file));
            // A save followed by a load keeps all four fields: key code 5, alt, no ctrl, shift.
            api.SaveModDataFile("keys.json", new KeyBindSave(5, true, false, true), "mymod", true);
            var loaded = api.LoadOrCreateModDataFile<KeyBindSave>("keys.json", "mymod", true);
            Assert.True(loaded.KeyCode == 5 && loaded.UseAlt && !loaded.UseCtrl && loaded.UseShift);

            // Unreadable JSON falls back to defaults and logs a "Failed loading file" line instead
            // of throwing.
            File.WriteAllText(file, "not json");
            Assert.Equal(0, api.LoadOrCreateModDataFile<KeyBindSave>("keys.json", "mymod", true).KeyCode);
            Assert.Contains(game.Log, line => line.Contains("Failed loading file keys.json"));

            // The percent sign and braces reach the log unchanged, so the text is not used as a
            // format string.
            api.Logger.Output(EnumLogType.Warning, "100% {done}");
            Assert.Contains("[Client Warning] 100% {done}", game.Log);
        }

        [Fact]
        public void BlockPosCalculatorGoesLeftToRightByFacingAndFindsFreeAreas()
        {
            var game = Join();
            var pos = new BlockPos(10, 50, 10);
            // From (10,50,10) with arguments 2 and 1: facing north gives x+2, z−1; east gives x+1,
            // z+2; south gives x−2, z+1; west gives x−1, z−2. The first argument steps to the
            // right of the facing, and the second steps toward it.
            Assert.Equal(new BlockPos(12, 50, 9), BlockPosCalculator.GetLeftToRightPositionHorizontal(2, 1, BlockFacing.NORTH, pos));
            Assert.Equal(new BlockPos(11, 50, 12), BlockPosCalculator.GetLeftToRightPositionHorizontal(2, 1, BlockFacing.EAST, pos));
            Assert.Equal(new BlockPos(8, 50, 11), BlockPosCalculator.GetLeftToRightPositionHorizontal(2, 1, BlockFacing.SOUTH, pos));
            Assert.Equal(new BlockPos(9, 50, 8), BlockPosCalculator.GetLeftToRightPositionHorizontal(2, 1, BlockFacing.WEST, pos));

            var world = game.Server.World;
            Assert.True(BlockPosCalculator.GetBlocksAvailableHorizontal(3, 2, BlockFacing.NORTH, pos, world));
            // A granite block at (11,50,9) lies inside the 3×2 area north of pos, so that area is
            // no longer free, while the one to the south still is.
            game.SetBlock("game:rock-granite", new BlockPos(11, 50, 9));
            Assert.False(BlockPosCalculator.GetBlocksAvailableHorizontal(3, 2, BlockFacing.NORTH, pos, world));
            Assert.True(BlockPosCalculator.GetBlocksAvailableHorizontal(3, 2, BlockFacing.SOUTH, pos, world));
        }

        [Fact]
        public void ReflectorReadsHiddenFieldsAndPublicMembers()
        {
            var game = Join();
            var stability = game.Client.ModLoader.GetModSystem<SystemTemporalStability>();
            // GetFieldValue reads the non-public field by name; an unknown name gives null and a
            // null target throws ArgumentNullException.
            Assert.IsType<TemporalStormRunTimeData>(stability.GetFieldValue("data"));
            Assert.Null(stability.GetFieldValue("nothing"));
            Assert.Throws<ArgumentNullException>(() => Reflector.GetFieldValue(null, "data"));

            // ToDynamic exposes the save's properties by name through a dynamic object.
            dynamic keys = new KeyBindSave(7, false, true, false).ToDynamic();
            Assert.Equal(7, (int)keys.KeyCode);
            Assert.True((bool)keys.UseCtrl);
        }
    }
}
