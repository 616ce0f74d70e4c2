/*
 * Holds the mod's language keys and texture paths as static strings, each prefixed with the
 * hudclock domain; the settings dialog passes the caption keys to Lang.Get.
 */
namespace hudclock.src.ui;

public class UiResources
{
  /// <summary>
  /// The private constructor leaves the class usable only through its static members.
  /// </summary>
  private UiResources()
  {
  }
  public static string KEYBIND_TIME_DIALOG_TITLE = "hudclock:hudclock-keybind-time-title";
  public static string KEYBIND_STORM_DIALOG_TITLE = "hudclock:hudclock-keybind-storm-title";
  public static string CAPTION_SEASON_FALL = "hudclock:hudclock-caption-season-fall";
  public static string CAPTION_SEASON_SPRING = "hudclock:hudclock-caption-season-spring";
  public static string CAPTION_SEASON_WINTER = "hudclock:hudclock-caption-season-winter";
  public static string CAPTION_SEASON_SUMMER = "hudclock:hudclock-caption-season-summer";
  public static string CAPTION_TEMPERATURE_DEGREES = "hudclock:hudclock-caption-temp-degrees";
  public static string CAPTION_TEMPERATURE_FAHRENHEIT = "hudclock:hudclock-caption-temp-fahrenheit";
  public static string CAPTION_ONLINE_PLAYERS = "hudclock:hudclock-caption-online-players";
  /// <summary>
  /// The {0} slot must be filled by a format call with an icon name before the path can be used.
  /// </summary>
  public static string IMAGE_HUD_SEASON_ICON = "hudclock:textures/hud/{0}-large.png";
  public static string IMAGE_HUD_STORM_ICON = "hudclock:textures/hud/tempstorm-large.png";
  
  /// <summary>
  /// Storm captions come as four separate keys, one for each storm state text.
  /// </summary>
  public static string CAPTION_STORM_FAR_AWAY = "hudclock:hudclock-caption-temp-storm-far-away";
  public static string CAPTION_STORM_DEACTIVATED =
    "hudclock:hudclock-caption-temp-storm-deactivated";
  public static string CAPTION_STORM_APPROACHING =
    "hudclock:hudclock-caption-temp-storm-approaching";
  public static string CAPTION_STORM_ACTIVE = "hudclock:hudclock-caption-temp-storm-active";
  public static string CAPTION_OPEN_MOD_SETTINGS = "hudclock:hudclock-open-mod-settings";
  public static string CAPTION_SETTINGS_DIALOG_TEMP_FAHRENHEIT = "hudclock:hudclock-mod-settings-temp-fahrenheit";
  public static string CAPTION_SETTINGS_DIALOG_MP_PLAYER_COUNT = "hudclock:hudclock-mod-settings-playercount-mp";
  public static string CAPTION_SETTINGS_DIALOG_CLAIMED_AREA = "hudclock:hudclock-mod-settings-claimed-area";
  /// <summary>
  /// This key and the rift, HUD position, wind speed and time format keys double as prefixes: the
  /// settings dialog appends a dash and a lowercased enum name to build each dropdown option key,
  /// so the language file needs one entry per enum member under each of these five keys.
  /// </summary>
  public static string CAPTION_SETTINGS_DIALOG_TEMP_STORM = "hudclock:hudclock-mod-settings-storm-dialog-shown";
  public static string CAPTION_SETTINGS_DIALOG_RIFT_ACTIVIY = "hudclock:hudclock-mod-settings-rift-activity-shown";
  public static string CAPTION_SETTINGS_DIALOG_HUD_POSITION = "hudclock:hudclock-mod-settings-hud-position";
  public static string CAPTION_SETTINGS_DIALOG_WIND_SPEED = "hudclock:hudclock-mod-settings-wind-speed-shown";
  public static string CAPTION_SETTINGS_DIALOG_SHOW_DATE = "hudclock:hudclock-mod-settings-show-date";
  public static string CAPTION_SETTINGS_DIALOG_SHOW_TIME = "hudclock:hudclock-mod-settings-show-time";
  public static string CAPTION_SETTINGS_DIALOG_SHOW_REALTIME = "hudclock:hudclock-mod-settings-show-realtime";
  public static string CAPTION_SETTINGS_DIALOG_TIME_FORMAT = "hudclock:hudclock-mod-settings-time-format";
  public static string CAPTION_SETTINGS_DIALOG_SHOW_SEASON = "hudclock:hudclock-mod-settings-show-season";
  public static string CAPTION_SETTINGS_DIALOG_SHOW_TEMEPRATURE = "hudclock:hudclock-mod-settings-show-temperature";
  public static string CAPTION_SETTINGS_DIALOG_SHOW_ROOM_INDICATOR = "hudclock:hudclock-mod-settings-show-room-indicator";
  public static string CAPTION_CLAIMED_BY = "hudclock:hudclock-mod-caption-dialog-claimed-by";

  /// <summary>
  /// Contains a {0} slot, so a format call must fill it before Lang.Get; with "5" the key becomes
  /// hudclock:hudclock-caption-wind-5.
  /// </summary>
  public static string CAPTION_WIND_SPEED = "hudclock:hudclock-caption-wind-{0}";
  public static string CAPTION_WIND_SPEED_PREFIX = "hudclock:hudclock-caption-wind-prefix";
  /// <summary>
  /// These short keys lack the hudclock- name part but still sit in the hudclock domain.
  /// </summary>
  public static string CAPTION_DATE_ONLY = "hudclock:dateonly";
  public static string CAPTION_TIME_ONLY = "hudclock:timeonly";
  public static string CAPTION_REALTIME_ONLY = "hudclock:realtimeonly";
  public static string CAPTION_REALTIME_PREFIX = "hudclock:hudclock-caption-realtime-prefix";
  public static string CAPTION_AM = "hudclock:am";
  public static string CAPTION_PM = "hudclock:pm";
}
