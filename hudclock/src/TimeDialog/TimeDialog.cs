/*
 * Shows a heads-up panel of text rows (season and temperature, in-game date and time, real clock
 * time, wind, rift activity, online players), plus an optional room icon, and redraws it on a 2.5
 * second tick. PrepareRenderBounds decides from the enable flags which rows exist and gives each a
 * fixed slot, and RenderTime then fills those slots in the same order using a running index. The
 * flags must therefore be set before Restart is called, because Restart rebuilds the slots, and a
 * flag changed without a Restart would make the two passes disagree. The controller supplies the
 * rift, room and online-player data through delegates and a callback.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using hudclock.src.ModSettings;
using hudclock.src.ui;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace hudclock.src.TimeDialog
{

    /// <summary>
    /// Mod to display the real game time on a hud element.
    /// </summary>
    /// <seealso href="https://wiki.vintagestory.at/index.php?title=Modding:Client_Hud" />
    public partial class TimeDialog : HudElement
    {
        /// <summary>
        /// Callbacks are supplied from outside, and every caller checks for null before invoking
        /// them, so leaving any unset just hides the matching row or icon.
        /// </summary>
        public delegate bool PlayerInRoom();
        public delegate BitmapRef RoomIndicatorIcon();
        public delegate string StringConsumer();
        
        /// <summary>
        /// One bounds entry per visible text row, in display order, followed by one last entry for
        /// the custom-drawn image area. RenderTime relies on that last position.
        /// </summary>
        private readonly List<ElementBounds> elementBounds = new List<ElementBounds>();


        private ElementBounds dialogBounds;
        private ElementBounds bgBounds;

        /// <summary>
        /// Text rows are 300 wide and start 10 in from the left. The image area is placed at the
        /// right end of the same span.
        /// </summary>
        private readonly int width = 300;
        private readonly int offsetWidth = 10;

        private TimeDialogController timeDialogController;
        private Settings settings;
        private WeatherSystemBase weatherSystemBase;

        /// <summary>
        /// Starts as Winter and is overwritten whenever the season text is built.
        /// </summary>
        EnumSeason season = EnumSeason.Winter;

        public bool IsOnlinePlayersDisplayEnabled { get; internal set; }
        public bool IsMultiplayer { get; internal set; }
        public bool ShowFahrenheit { get; internal set; }
        public bool IsRiftDisplayEnabled { get; internal set; }
        public bool IsSeasonEnabled { get; internal set; }
        public bool IsTemperatureEnabled { get; internal set; }
        public bool IsDateEnabled { get; internal set; }
        public bool IsTimeEnabled { get; internal set; }
        public bool IsRoomIndicatorEnabled { get; internal set; }
        public bool IsRealtimeEnabled { get; internal set; }
        public override string ToggleKeyCombinationCode { get => "TimeDialog"; }
        public EnumDialogArea DialogPosition { get; set; } = EnumDialogArea.LeftTop;

        public DialogDisplayStates.TimeDisplayState TimeDisplayState { get; internal set; }
        public DialogDisplayStates.WindDisplayState WindDisplayState { get; internal set; }

        public PlayerInRoom IsPlayerInRoom;
        public RoomIndicatorIcon GetRoomIcon;
        public StringConsumer RiftCodeAnswer;


        /// <summary>
        /// Reused for each season and temperature string and cleared before every use, so it holds
        /// no state between renders.
        /// </summary>
        private readonly StringBuilder localBuilder = new StringBuilder();

        private int OnlinePlayers = 0;
        private int padding = 10;
        private int elementPadding = 5;
        private int elementHeight = 17;
        /// <summary>
        /// Number of row slots handed out since the last reset. It is only meaningful during
        /// PrepareRenderBounds.
        /// </summary>
        private int elementHeightCounter;

        /// <summary>
        /// Holds the icon fetched on the latest render that checked the room indicator.
        /// </summary>
        private BitmapRef roomIcon;
        private BitmapRef imageSpring;
        private BitmapRef imageSummer;
        private BitmapRef imageFall;
        private BitmapRef imageWinter;

        /// <summary>
        /// The four season bitmaps are loaded once here and stay alive until OnLeaveWorld disposes
        /// them.
        /// </summary>
        public TimeDialog(ICoreClientAPI capi, TimeDialogController timeDialogController) : base(capi)
        {
            this.timeDialogController = timeDialogController;
            weatherSystemBase = capi.ModLoader.GetModSystem<WeatherSystemBase>();

            imageSpring = capi.Assets.Get(new AssetLocation(string.Format(UiResources.IMAGE_HUD_SEASON_ICON, "spring"))).ToBitmap(capi);
            imageSummer = capi.Assets.Get(new AssetLocation(string.Format(UiResources.IMAGE_HUD_SEASON_ICON, "summer"))).ToBitmap(capi);
            imageFall   = capi.Assets.Get(new AssetLocation(string.Format(UiResources.IMAGE_HUD_SEASON_ICON, "fall"))).ToBitmap(capi);
            imageWinter = capi.Assets.Get(new AssetLocation(string.Format(UiResources.IMAGE_HUD_SEASON_ICON, "winter"))).ToBitmap(capi);
        }

        /// <summary>
        /// Zero means no tick listener has been registered yet.
        /// </summary>
        long registerListenerNumber = 0;

        /// <summary>
        /// Rebuilds the row layout and then replaces the 2500 ms tick listener. On a repeat call
        /// the old listener is removed and one render runs at once, so the new layout shows without
        /// waiting for the next tick. On the first call nothing renders until the first tick.
        /// </summary>
        internal void Restart()
        {
            PrepareRenderBounds();

            if (registerListenerNumber != 0)
            {
                capi.Event.UnregisterGameTickListener(registerListenerNumber);
                TickClient(0);
            }

            registerListenerNumber = capi.Event.RegisterGameTickListener(TickClient, 2500);
        }

        /// <summary>
        /// Hotkey handler. It flips visibility and returns true to report the key as handled.
        /// </summary>
        public bool ToggleVisible(KeyCombination comb)
        {
            if (IsOpened())
                TryClose();
            else
                TryOpen();
            
            return true;
        }

        /// <summary>
        /// Height of the image area for the given number of rows, e.g. 3 rows gives 10 + 17 * 3 =
        /// 61.
        /// </summary>
        private int CalculateImageHeight(int elementsToDraw)
        {
            return padding + elementHeight * elementsToDraw;
        }

        /// <summary>
        /// Returns the Y of the next row and advances the counter: 5 for the first row, then 22,
        /// then 39, and so on.
        /// </summary>
        private int GetNextElementOffsetY()
        {
            int offSet = elementPadding + elementHeight * elementHeightCounter;
            elementHeightCounter = elementHeightCounter + 1;
            return offSet;
        }

        private void ResetElementHeightCounter()
        {
            elementHeightCounter = 0;
        }

        /// <summary>
        /// The whole panel is hidden only when no text row is shown and the room indicator is also
        /// off.
        /// </summary>
        private bool isGuiHidden()
        {
            if (isTextGuiHidden())
            {
                return !IsRoomIndicatorEnabled;
            }

            return false;
        }

        /// <summary>
        /// Uses the same conditions as PrepareRenderBounds to answer whether it would create no
        /// text row at all. The online-player row counts only in multiplayer.
        /// </summary>
        private bool isTextGuiHidden()
        {
            if (!IsSeasonEnabled &&
                !IsTemperatureEnabled &&
                !IsDateEnabled &&
                !IsTimeEnabled &&
                WindDisplayState == DialogDisplayStates.WindDisplayState.NEVER &&
                (!IsRiftDisplayEnabled || RiftCodeAnswer == null))
            {
                if (IsOnlinePlayersDisplayEnabled) {
                    return !IsMultiplayer;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prepares the rendering of the clock
        /// </summary>
        private void PrepareRenderBounds()
        {
            // The counter and the list must be reset together. Otherwise the Y offsets would
            // continue from the previous layout.
            ResetElementHeightCounter();
            elementBounds.Clear();
            dialogBounds = ElementStdBounds
                .AutosizedMainDialog
                .WithAlignment(DialogPosition)
                .WithFixedPadding(padding);
            
            
            // The checks below must stay in the same order as the AddStaticText calls in
            // RenderTime, which use the slots by index.
            if (IsSeasonEnabled || IsTemperatureEnabled)
            {
                elementBounds.Add(ElementBounds.Fixed(offsetWidth, GetNextElementOffsetY(), width, elementHeight));
            }

            if (IsDateEnabled || IsTimeEnabled)
            {
                elementBounds.Add(ElementBounds.Fixed(offsetWidth, GetNextElementOffsetY(), width, elementHeight));
                // The real-time row exists only as a second line under the date or time row, so it
                // needs one of those enabled as well.
                if (IsRealtimeEnabled)
                {
                    elementBounds.Add(ElementBounds.Fixed(offsetWidth, GetNextElementOffsetY(), width, elementHeight));
                }
            }

            if (WindDisplayState != DialogDisplayStates.WindDisplayState.NEVER)
            {
                elementBounds.Add(ElementBounds.Fixed(offsetWidth, GetNextElementOffsetY(), width, elementHeight));
            }

            if (IsRiftDisplayEnabled && RiftCodeAnswer != null)
            {
                elementBounds.Add(ElementBounds.Fixed(offsetWidth, GetNextElementOffsetY(), width, elementHeight));
            }

            if (IsOnlinePlayersDisplayEnabled && IsMultiplayer) {
                elementBounds.Add(ElementBounds.Fixed(offsetWidth, GetNextElementOffsetY(), width, elementHeight));
            }
            // Computed before the image entry is added, so only text rows count toward its height.
            int imageHeight = CalculateImageHeight(elementBounds.Count);
            // Image area at X = 10 + 300 - 100 = 210, 100 wide, spanning the height of all rows.
            elementBounds.Add(ElementBounds.Fixed(offsetWidth + width - 100, 0, 100, imageHeight));

            bgBounds = ElementBounds.Fill;
            bgBounds.BothSizing = ElementSizing.FitToChildren;
            bgBounds.WithChildren(elementBounds.ToArray());
            bgBounds.WithFixedPadding(0);
            bgBounds.WithFixedMargin(0.0);
        }

        /// <summary>
        /// The tick argument is ignored. The player count is refreshed only in multiplayer, so in
        /// single player it keeps its last value.
        /// </summary>
        public void TickClient(float gameTick)
        {
            if (IsMultiplayer) {
                OnlinePlayers = timeDialogController.GetCurrentOnlinePlayers();
            }
            RenderTime();
        }
        
        /// <summary>
        /// True once a composer has been built and can be cleared and recomposed rather than
        /// created again.
        /// </summary>
        private bool alreadyComposed = false;
        private void RenderTime()
        {
            // Walks through elementBounds in step with the order used in PrepareRenderBounds.
            int index = 0;
            if (alreadyComposed)
            {
                this.SingleComposer.Clear(dialogBounds);
            }
            else
            {
                this.SingleComposer = capi.Gui.CreateCompo(this.ToggleKeyCombinationCode, dialogBounds);
            }
            // An empty composer is composed so nothing is drawn. alreadyComposed stays false on
            // this path, so the next render creates a new composer again.
            if (isGuiHidden())
            {
                SingleComposer.Compose(true);
                return;
            }

            // The last element of elementBounds is the image area set up in PrepareRenderBounds,
            // and OnDraw is drawn into it.
            SingleComposer.AddShadedDialogBG(bgBounds , false, 0d, 0.75f).AddStaticCustomDraw(elementBounds[elementBounds.Count - 1], OnDraw);
            if (IsSeasonEnabled || IsTemperatureEnabled)
            {
                this.SingleComposer.AddStaticText(GetSeasonAndTemperatureText(), CairoFont.WhiteDetailText(), elementBounds[index++]);
            }

            if (IsDateEnabled || IsTimeEnabled)
            {
                this.SingleComposer.AddStaticText(GetCalendarDateTime(), CairoFont.WhiteDetailText(), elementBounds[index++]);
            }
                
            if((IsDateEnabled || IsTimeEnabled) && IsRealtimeEnabled)
            {
                this.SingleComposer.AddStaticText(GetRealtime(), CairoFont.WhiteDetailText(), elementBounds[index++]);
            }
            if (WindDisplayState != DialogDisplayStates.WindDisplayState.NEVER)
            {
                this.SingleComposer.AddStaticText(getWindSpeed(), CairoFont.WhiteDetailText(), elementBounds[index++]);
            }
                
            if(IsRiftDisplayEnabled && RiftCodeAnswer != null)
            {
                this.SingleComposer.AddStaticText(Lang.Get("Rift activity: {0}", Lang.Get("rift-activity-"+RiftCodeAnswer())), CairoFont.WhiteDetailText(), elementBounds[index++]);
            }

            if (IsOnlinePlayersDisplayEnabled && IsMultiplayer) {
                this.SingleComposer.AddStaticText(Lang.Get(UiResources.CAPTION_ONLINE_PLAYERS, OnlinePlayers), CairoFont.WhiteDetailText(), elementBounds[index++]);
            }

            // The icon is added only if both callbacks are set, the player is in a room, and the
            // callback returns a non-null icon. It is placed in a 32 by 32 box at the bottom
            // right.
            if (IsRoomIndicatorEnabled && IsPlayerInRoom != null && GetRoomIcon != null)
            {
                bool isPlayerInRoom = IsPlayerInRoom();
                roomIcon = GetRoomIcon();
                if (isPlayerInRoom && roomIcon != null)
                {
                    this.SingleComposer.AddStaticCustomDraw(ElementBounds.FixedOffseted(EnumDialogArea.RightBottom, 0d, 0d, 32d,32d), OnDrawRoomIndicator);
                }
            }
            // After the first build, the existing composer is recomposed with the elements that
            // were just added.
            if (alreadyComposed)
            {
                SingleComposer.ReCompose();
            }
            else
            {
                alreadyComposed = true;
                SingleComposer = SingleComposer.Compose();
            }
        }

        /// <summary>
        /// Builds the date, the time, or both, depending on which flags are enabled. It returns an
        /// empty string when there is no calendar or when both flags are off.
        /// </summary>
        private string GetCalendarDateTime()
        {
            IGameCalendar calendar = capi.World.Calendar;
            string calendarDatTimeInfo = "";
            if (calendar == null) return calendarDatTimeInfo;
            if (IsDateEnabled && IsTimeEnabled)
            {
                // Day of month is 1-based. For example, TotalDays 38.4 with 9 days per month gives
                // 38.4 % 9 = 2.4, truncated to 2, plus 1 equals day 3.
                int day = (int)(calendar.TotalDays % calendar.DaysPerMonth) + 1;
                string month = Lang.Get("month-" + calendar.MonthName);
                string dateString = Lang.Get(UiResources.CAPTION_DATE_ONLY, day, month, calendar.Year);
                float hoursOfDay = calendar.HourOfDay;
                int currentHour = (int)hoursOfDay;
                // The fraction of the hour becomes whole minutes, truncated. For example,
                // HourOfDay 14.75 gives 14:45.
                int currentMinute = (int)((hoursOfDay - currentHour) * 60);
                string timeString = FormatTime(currentHour, currentMinute);
                return dateString + " " + timeString;
            }
            else if(!IsDateEnabled && IsTimeEnabled)
            {
                float hoursOfDay = calendar.HourOfDay;
                int currentHour = (int)hoursOfDay;
                int currentMinute = (int)((hoursOfDay - currentHour) * 60);
                return FormatTime(currentHour, currentMinute);
            } 
            else if(IsDateEnabled && !IsTimeEnabled)
            {
                // The same day calculation as above, but here the year is passed as an already
                // formatted string instead of a number.
                return Lang.Get(UiResources.CAPTION_DATE_ONLY, (int)(calendar.TotalDays % calendar.DaysPerMonth) + 1, Lang.Get("month-" + calendar.MonthName), calendar.Year.ToString("0"));
            }
            return calendarDatTimeInfo;
        }

        private string GetRealtime()
        {
            // Uses the local system clock, not game time.
            DateTime now = DateTime.Now;
            string realtimePrefix = Lang.Get(UiResources.CAPTION_REALTIME_PREFIX);
            string timeString = FormatTime(now.Hour, now.Minute);
            return realtimePrefix + " " + timeString;
        }

        /// <summary>
        /// In 24-hour mode the result looks like "07:05". Otherwise hours 0 and 12 show as 12, so
        /// hour 0 gives "12:xx" with the AM caption and hour 13 gives "01:xx" with the PM caption.
        /// </summary>
        private string FormatTime(int hour, int minute)
        {
            if (TimeDisplayState == DialogDisplayStates.TimeDisplayState.TWENTYFOUR_HOUR)
                return $"{hour:00}:{minute:00}";
            int displayHour = hour % 12;
            if (displayHour == 0) displayHour = 12;
            string amPm = hour < 12 ? Lang.Get(UiResources.CAPTION_AM) : Lang.Get(UiResources.CAPTION_PM);
            return $"{displayHour:00}:{minute:00} {amPm}";
        }
        
        /// <summary>
        /// When the calendar is missing, a warning is logged and the season part is left empty, but
        /// the temperature is still produced.
        /// </summary>
        private string GetSeasonAndTemperatureText()
        {
            IGameCalendar calendar = capi.World.Calendar;
            if(calendar == null)
            {
                capi.Logger.Warning("No calendar available from Client-API in HUD Clock Mod");
            }
            localBuilder.Clear();
            
            // if only the Season is enabled
            if (IsSeasonEnabled && !IsTemperatureEnabled)
            {
                season = getSeasonAtPlayer(calendar, capi.World.Player);
                localBuilder.AppendFormat("{0}", calendar == null ? "" : getSeasonString(season));
            }
            // if the season and the temperature are enabled
            else if (IsSeasonEnabled && IsTemperatureEnabled)
            {
                season = getSeasonAtPlayer(calendar, capi.World.Player);
                localBuilder.AppendFormat("{0}, {1}", calendar == null ? "" : getSeasonString(season), getTemperature(capi.World.Player));
            }
            // if only the temperature is enabled
            else if (!IsSeasonEnabled && IsTemperatureEnabled)
            {
                localBuilder.AppendFormat("{0}", getTemperature(capi.World.Player));
            }
            // return the string that displays the season and/or temperature
            return localBuilder.ToString();
        }

        /// <summary>
        /// Reads the wind at the player's position. It shows "..." until weather data is available,
        /// a percentage in PERCENT mode, and otherwise a translated Beaufort-style label.
        /// </summary>
        private string getWindSpeed()
        {
            Vec3d pos = new Vec3d(capi.World.Player.Entity.SidedPos.X, capi.World.Player.Entity.SidedPos.Y, capi.World.Player.Entity.SidedPos.Z);
            if (weatherSystemBase.WeatherDataSlowAccess == null)
            {
                return Lang.Get(UiResources.CAPTION_WIND_SPEED_PREFIX, "...");
            }
            double windSpeed = weatherSystemBase.WeatherDataSlowAccess.GetWindSpeed(pos);
            if(WindDisplayState == DialogDisplayStates.WindDisplayState.PERCENT)
            {
                // Wind speed is scaled by 100 and rounded to a whole number, e.g. 0.347 gives
                // "35%".
                return Lang.Get(UiResources.CAPTION_WIND_SPEED_PREFIX, Math.Round(windSpeed * 100, 0).ToString() + "%");
            }
            return Lang.Get(UiResources.CAPTION_WIND_SPEED_PREFIX, Lang.Get(string.Format(UiResources.CAPTION_WIND_SPEED, BeaufortScalaWind.getWindValue(windSpeed))));
        }

        /// <summary>
        /// Returns the picture of the current season
        /// </summary>
        /// <param name="season">The current season</param>
        /// <returns>A <see cref="BitmapRef"/> for the respective season or <see langword="null"/></returns>
        private BitmapRef getCurrentSeasonImage(EnumSeason? season)
        {
            // A null or unrecognized season gives null.
            return season switch
            {
                EnumSeason.Spring => imageSpring,
                EnumSeason.Fall => imageFall,
                EnumSeason.Summer => imageSummer,
                EnumSeason.Winter => imageWinter,
                _ => null,
            };
        }

        /// <summary>
        /// Gets the temperature for the respective world position of the player and returns it as string with leading degree sign.
        /// </summary>
        /// <param name="player">Current client</param>
        /// <returns>The temperature as string including degree sing.</returns>
        /// <seealso cref="Lang.Get(string, object[])"/>
        private string getTemperature(IClientPlayer player)
        {
            // holy moly that is a long call
            float temperature = capi.World.BlockAccessor.GetClimateAt(player.Entity.SidedPos.AsBlockPos, EnumGetClimateMode.NowValues).Temperature;
            
            // Climate values are read in Celsius and converted only when Fahrenheit display is on.
            if (ShowFahrenheit) {
                temperature = calculateAsFahrenheit(temperature);
            }

            // Invariant culture keeps the decimal point a dot whatever the locale, and exactly one
            // decimal place is shown, e.g. 20.0 °C becomes "68.0" in Fahrenheit mode.
            return Lang.Get(ShowFahrenheit ? UiResources.CAPTION_TEMPERATURE_FAHRENHEIT:UiResources.CAPTION_TEMPERATURE_DEGREES, string.Format(CultureInfo.InvariantCulture, "{0:0.0}", temperature));
        }

        private float calculateAsFahrenheit(float temperature)
        {
            // Standard Celsius-to-Fahrenheit conversion, e.g. -10 gives 14.
            return temperature *9/5f+32;
        }

        private EnumSeason getSeasonAtPlayer(IGameCalendar calendar, IClientPlayer player)
        {
            // Returns Winter when there is no player or no calendar.
            if (player == null || calendar == null)
            {
                // fallback to winter, because why not
                return EnumSeason.Winter;
            }

            // Convert.ToInt32 rounds to the nearest integer instead of truncating, e.g. X = 10.6
            // becomes 11.
            int posX = Convert.ToInt32(player.Entity.SidedPos.X);
            int posY = Convert.ToInt32(player.Entity.SidedPos.Y);
            int posZ = Convert.ToInt32(player.Entity.SidedPos.Z);
            int dimension = Convert.ToInt32(player.Entity.SidedPos.Dimension);
            // With zero variance, minPos and maxPos are the same, so the search visits just one
            // block.
            int variance = 0;

            EnumSeason season = EnumSeason.Winter;
            BlockPos minPos = new BlockPos(posX - variance, posY - variance, posZ - variance, dimension);
            BlockPos maxPos = new BlockPos(posX + variance, posY + variance, posZ + variance, dimension);
            
            // read the season of the block at the player's position
            capi.World.BlockAccessor.SearchBlocks(minPos, maxPos, (Block block, BlockPos blockPos) =>
            {
                // The season is taken from the calendar for the visited block position. If no
                // non-null block is visited, the result stays Winter.
                if (block != null)
                {
                    season = calendar.GetSeason(blockPos);
                    return true;
                }
                return false;
            });
            return season;
        }
        
        /// <summary>
        /// returns the season as string with the help of <see cref="Lang.Get(string, object[])"/>
        /// </summary>
        /// <param name="season">The season</param>
        /// <returns>The translated season, or "..." for an unknown season</returns>
        private string getSeasonString(EnumSeason season)
        {
            return season switch
            {
                EnumSeason.Fall => Lang.Get(UiResources.CAPTION_SEASON_FALL),
                EnumSeason.Winter => Lang.Get(UiResources.CAPTION_SEASON_WINTER),
                EnumSeason.Spring => Lang.Get(UiResources.CAPTION_SEASON_SPRING),
                EnumSeason.Summer => Lang.Get(UiResources.CAPTION_SEASON_SUMMER),
                _ => Lang.Get("..."),
            };
        }
        
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
        }
        
        public override void OnGuiClosed()
        {
            // Clearing the flag makes the next render create a new composer instead of clearing
            // the old one.
            this.alreadyComposed = false;
            base.OnGuiClosed();
        }

        /// <summary>
        /// Releases the four season bitmaps loaded in the constructor. The dialog must not render
        /// again after this.
        /// </summary>
        internal void OnLeaveWorld()
        {
            imageFall.Dispose();
            imageWinter.Dispose();
            imageSummer.Dispose();
            imageSpring.Dispose();
        }

        public override void Dispose()
        {
            // Reset so any later render builds a new composer.
            alreadyComposed = false;
            base.Dispose();
        }
    }
}
