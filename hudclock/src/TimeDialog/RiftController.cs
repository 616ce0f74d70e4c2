using System;
using System.Reflection;
using hudclock.src.busineslogic;
using Vintagestory.API.Client;
using Vintagestory.GameContent;

namespace hudclock.src.TimeDialog;

public class RiftController
{
  private readonly ICoreClientAPI clientApi;
  private ModSystemRiftWeather modSystemRiftWeather;
  private FieldInfo currentPatternField;
  private string lastCode;
  public bool IsTemporalRiftModEnabled { get; private set; }
  public string CurrentRiftActivity => ReadRiftModCurrentCode();

  public RiftController(ICoreClientAPI clientApi)
  {
    this.clientApi = clientApi;
    IsTemporalRiftModEnabled = clientApi.World.Config.GetString("temporalRifts") != "off";
    modSystemRiftWeather = clientApi.ModLoader.GetModSystem<ModSystemRiftWeather>();
    // Private field looked up by name. If it is absent, the read below fails, logs an error and
    // disables the flag.
    currentPatternField = typeof(ModSystemRiftWeather).GetField("curPattern", BindingFlags.Instance | BindingFlags.NonPublic);
    if (IsTemporalRiftModEnabled)
    {
      // Early read logs the first code, or turns IsTemporalRiftModEnabled off if reflection fails.
      ReadRiftModCurrentCode();
      clientApi.Logger.Debug("RiftController loaded");
    }
    else
    {
      clientApi.Logger.Notification("Rift weather not available");
    }
  }

  /// <summary>
  /// Attempts to read the current rift activity code.
  /// Casting in dynamic type needed to call Code property of both RiftEvent and RiftActivity classes
  ///  (which are the available pattern types) the same way and to avoid redundant code.
  /// </summary>
  private string ReadRiftModCurrentCode()
  {
    try
    {
      dynamic currentPattern = Reflector.ToDynamic(currentPatternField.GetValue(modSystemRiftWeather));
      string code = (string)currentPattern.Code;
      // Logs only on change, since CurrentRiftActivity reads on every access.
      if (code != lastCode)
      {
        clientApi.Logger.Debug("Rift weather value: {0}", code);
        lastCode = code;
      }

      return code;
    }
    catch (Exception e)
    {
      clientApi.Logger.Error("Calling Rift-WeatherMod caused an error: {0}", e.Message);
      IsTemporalRiftModEnabled = false;
      return "n/a";
    }
  }

  internal void OnLeaveWorld()
  {
    // Later reads then fail inside the try and return "n/a".
    modSystemRiftWeather = null;
  }
}
