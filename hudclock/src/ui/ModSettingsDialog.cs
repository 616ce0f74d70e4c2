/*
 * Builds and drives the mod's settings window, with eight on/off switches in a left column and, on
 * the right, five dropdowns plus a realtime switch, each bound to a property of the controller's
 * ModSettings. Opening the dialog rebuilds the whole composer and then copies the current settings
 * into the widgets, so the layout must exist before any value is set. Each switch or dropdown
 * change writes straight into ModSettings, but the controller is told of the changes only when the
 * dialog closes. Dropdown options come from enum names, and their labels are language keys derived
 * from those names.
 */
using System;
using hudclock.src.ModSettings;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using static hudclock.src.ModSettings.DialogDisplayStates;

namespace hudclock.src.ui;

internal class ModSettingsDialog : GuiDialog

{
  /// <summary>
  /// Also used as the composer key in RenderDialog, so the composed GUI is registered under this
  /// same code.
  /// </summary>
  public override string ToggleKeyCombinationCode => "modSettingsDialog";
  /// <summary>
  /// Supplies the ModSettings object that every handler writes into directly, and receives
  /// OnSettingsUpdated on close.
  /// </summary>
  private ClockModSettingsController controller;
  /// <summary>
  /// Null until RenderDialog runs; LoadControllerSettings dereferences it, which is why TryOpen
  /// renders first.
  /// </summary>
  private GuiComposer? guiComposer;
  private ElementBounds dialogBounds;
  private ElementBounds bgBounds;

  public ModSettingsDialog(ICoreClientAPI capi, ClockModSettingsController controller) : base(capi)
  {
    this.controller = controller;
    // The background fills the dialog with 10 units of horizontal padding and none vertically, and
    // later sizes itself to its children.
    bgBounds = ElementBounds.Fill.WithFixedPadding(10.0, 0.0);
    dialogBounds =
      ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterFixed);
  }

  /// <summary>
  /// Recreates the composer on every call, so widgets keep no state between openings; their values
  /// are restored afterwards by LoadControllerSettings.
  /// </summary>
  private void RenderDialog()
  {
    // Left column: labels at x 20 and switches at x 280. Right column: labels at x 400 and
    // dropdowns at x 600. Both columns start at y 50.
    var hudDisplayStatesLabelBounds = ElementBounds.Fixed(20, 50, 270, 42);
    var hudDisplayStatesSelectionBounds = ElementBounds.Fixed(280.0, 50, 100.0, 32.0);
    var infoDisplayStatesLabelBounds = ElementBounds.Fixed(400, 50, 200, 42);
    var infoDisplayStatesSelectionBounds = ElementBounds.Fixed(600.0, 50, 250.0, 32.0);
    
    guiComposer = capi.Gui
      .CreateCompo(this.ToggleKeyCombinationCode, this.dialogBounds)
      .AddShadedDialogBG(this.bgBounds)
      .AddDialogTitleBar(Lang.Get(UiResources.CAPTION_OPEN_MOD_SETTINGS), this.OnTitleBarClose);

    // Each label gets a copy that is assigned back to the variable, so the next BelowCopy stacks
    // under it, one 42-high row further down; the variable ends on the last row.
    guiComposer.AddStaticText(
      Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_SHOW_SEASON),
      CairoFont.WhiteSmallText(), hudDisplayStatesLabelBounds = hudDisplayStatesLabelBounds.FlatCopy());
    guiComposer.AddStaticText(
      Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_SHOW_TEMEPRATURE),
      CairoFont.WhiteSmallText(), hudDisplayStatesLabelBounds = hudDisplayStatesLabelBounds.BelowCopy());
    guiComposer.AddStaticText(
      Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_TEMP_FAHRENHEIT),
      CairoFont.WhiteSmallText(), hudDisplayStatesLabelBounds = hudDisplayStatesLabelBounds.BelowCopy());
    guiComposer.AddStaticText(
      Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_SHOW_DATE),
      CairoFont.WhiteSmallText(), hudDisplayStatesLabelBounds = hudDisplayStatesLabelBounds.BelowCopy());
    guiComposer.AddStaticText(
      Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_SHOW_TIME),
      CairoFont.WhiteSmallText(), hudDisplayStatesLabelBounds = hudDisplayStatesLabelBounds.BelowCopy());
    guiComposer.AddStaticText(
      Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_SHOW_ROOM_INDICATOR),
      CairoFont.WhiteSmallText(), hudDisplayStatesLabelBounds = hudDisplayStatesLabelBounds.BelowCopy());
    guiComposer.AddStaticText(
      Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_MP_PLAYER_COUNT),
      CairoFont.WhiteSmallText(), hudDisplayStatesLabelBounds = hudDisplayStatesLabelBounds.BelowCopy());
    guiComposer.AddStaticText(
      Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_CLAIMED_AREA),
      CairoFont.WhiteSmallText(), hudDisplayStatesLabelBounds = hudDisplayStatesLabelBounds.BelowCopy());
    
    
    // Switches are 32 high and each BelowCopy adds a gap of 10, giving the same 42 step as the
    // labels, so each switch stays level with its caption; the switch order must match the label
    // order above.
    guiComposer.AddSwitch(this.OnToggleSeason, hudDisplayStatesSelectionBounds = hudDisplayStatesSelectionBounds.FlatCopy(), "ToggleSeason", 30, 4);
    guiComposer.AddSwitch(this.OnToggleTemperature, hudDisplayStatesSelectionBounds = hudDisplayStatesSelectionBounds.BelowCopy(0, 10), "ToggleTemperature", 30, 4);
    guiComposer.AddSwitch(this.OnToggleFahrenheit, hudDisplayStatesSelectionBounds = hudDisplayStatesSelectionBounds.BelowCopy(0, 10), "ToggleFahrenheit", 30, 4);
    guiComposer.AddSwitch(this.OnToggleDate, hudDisplayStatesSelectionBounds = hudDisplayStatesSelectionBounds.BelowCopy(0, 10),
                          "ToggleDateEnabled", 30, 4);
    guiComposer.AddSwitch(this.OnToggleTime, hudDisplayStatesSelectionBounds = hudDisplayStatesSelectionBounds.BelowCopy(0, 10),
                          "ToggleTimeEnabled", 30, 4);
    guiComposer.AddSwitch(this.OnToggleRoomIndicator, hudDisplayStatesSelectionBounds = hudDisplayStatesSelectionBounds.BelowCopy(0, 10),
                          "ToggleRoomIndicator", 30, 4);
    guiComposer.AddSwitch(this.OnToggleShowOnlinePlayer, hudDisplayStatesSelectionBounds = hudDisplayStatesSelectionBounds.BelowCopy(0, 10), "ToggleShowOnlinePlayer", 30, 4);
    guiComposer.AddSwitch(this.OnShowClaimedArea, hudDisplayStatesSelectionBounds = hudDisplayStatesSelectionBounds.BelowCopy(0, 10), "ToggleShowClaimedArea", 30, 4);

    // Each dropdown starts at index 0 here, and LoadControllerSettings replaces that with the
    // saved state. Option codes are enum names and labels are their language keys in the same
    // order, so index i means the same state in both arrays.
    ElementBounds stormStateBounds = infoDisplayStatesSelectionBounds.FlatCopy();
    guiComposer.AddDropDown(GetStormDialogStates(), GetStormDialogStatesLocales(), 0, this.OnStormDialogStateChanged,
                            stormStateBounds,
                            "ToggleStormDialogState");
    ElementBounds windStateBounds = stormStateBounds.BelowCopy(0, 10);
    guiComposer.AddDropDown(GetWindDisplayStates(), GetWindDialogStatesLocales(), 0, this.OnWindDisplayStateChanged,
                            windStateBounds, "ToggleShowWindDisplay");

    ElementBounds riftStateBounds = windStateBounds.BelowCopy(0, 10);
    guiComposer.AddDropDown(GetRiftDisplayStates(), GetRiftDialogStatesLocales(), 0, this.OnRiftDisplayStateChanged,
                            riftStateBounds, "ToggleShowRiftDisplay");
    ElementBounds hudStateBounds = riftStateBounds.BelowCopy(0, 10);
    guiComposer
      .AddDropDown(GetHudDisplayStates(), GetHudDialogStatesLocales(), 0, this.OnHudDisplayStateChanged,
                   hudStateBounds, "HUDPositionDropdown");
    ElementBounds timeStateBounds = hudStateBounds.BelowCopy(0, 10);
    guiComposer.AddDropDown(GetTimeDisplayStates(), GetTimeDialogStatesLocales(), 0, this.OnTimeDisplayStateChanged,
                            timeStateBounds, "ToggleTimeDisplayState");

    // The realtime switch reuses the dropdown column's 250-wide bounds and sits under the last
    // dropdown.
    ElementBounds realtimeBounds = timeStateBounds.BelowCopy(0, 10);
    guiComposer.AddSwitch(this.OnToggleShowRealtime, realtimeBounds, "ToggleShowRealtime", 30, 4);
    
    // Right-hand captions must follow the order storm, wind, rift, HUD position, time format,
    // realtime, so they line up with the controls built above.
    guiComposer.AddStaticText(
      Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_TEMP_STORM),
      CairoFont.WhiteSmallText(), infoDisplayStatesLabelBounds = infoDisplayStatesLabelBounds.FlatCopy());
    guiComposer.AddStaticText(Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_WIND_SPEED),
                              CairoFont.WhiteSmallText(),
                              infoDisplayStatesLabelBounds = infoDisplayStatesLabelBounds.BelowCopy());
    guiComposer.AddStaticText(Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_RIFT_ACTIVIY),
                              CairoFont.WhiteSmallText(),
                              infoDisplayStatesLabelBounds = infoDisplayStatesLabelBounds.BelowCopy());
    guiComposer.AddStaticText(Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_HUD_POSITION),
                              CairoFont.WhiteSmallText(),
                              infoDisplayStatesLabelBounds = infoDisplayStatesLabelBounds.BelowCopy());
    guiComposer.AddStaticText(Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_TIME_FORMAT),
                              CairoFont.WhiteSmallText(),
                              infoDisplayStatesLabelBounds = infoDisplayStatesLabelBounds.BelowCopy());
    guiComposer.AddStaticText(Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_SHOW_REALTIME),
                              CairoFont.WhiteSmallText(),
                              infoDisplayStatesLabelBounds = infoDisplayStatesLabelBounds.BelowCopy());

    infoDisplayStatesSelectionBounds.WithChild(stormStateBounds);
    infoDisplayStatesSelectionBounds.WithChild(windStateBounds);
    infoDisplayStatesSelectionBounds.WithChild(riftStateBounds);
    infoDisplayStatesSelectionBounds.WithChild(hudStateBounds);
    infoDisplayStatesSelectionBounds.WithChild(timeStateBounds);
    infoDisplayStatesSelectionBounds.WithChild(realtimeBounds);

    // FitToChildren lets the background, and with it the autosized dialog, grow to enclose the
    // given bounds; after the reassignments above, the label and switch variables hold their last
    // rows.
    bgBounds.BothSizing = ElementSizing.FitToChildren;
    bgBounds.WithChildren(hudDisplayStatesLabelBounds,
                          hudDisplayStatesSelectionBounds,
                          infoDisplayStatesLabelBounds,
                          infoDisplayStatesSelectionBounds,
                          stormStateBounds);
    
    // Compose finalises the layout, and assigning SingleComposer makes it the composer this
    // GuiDialog draws.
    SingleComposer = guiComposer.Compose();
  }

  /// <summary>
  /// Builds labels index-for-index with the codes, where each key is the caption key, a dash and
  /// the lowercased enum name, passed through Lang.Get; a state named X is labelled by the storm
  /// caption key ending in "-x".
  /// </summary>
  private string[] GetStormDialogStatesLocales()
  {
    var states = GetStormDialogStates();
    var locales = new string[states.Length];

    for (var i = 0; i < states.Length; i++) locales[i] = Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_TEMP_STORM + "-" + states[i].ToLower());
    return locales;
  }

  private string[] GetWindDialogStatesLocales()
  {
    var states = GetWindDisplayStates();
    var locales = new string[states.Length];

    for (var i = 0; i < states.Length; i++) locales[i] = Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_WIND_SPEED + "-" + states[i].ToLower());
    return locales;
  }

  private string[] GetRiftDialogStatesLocales()
  {
    var states = GetRiftDisplayStates();
    var locales = new string[states.Length];

    for (var i = 0; i < states.Length; i++) locales[i] = Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_RIFT_ACTIVIY + "-" + states[i].ToLower());
    return locales;
  }

  private string[] GetHudDialogStatesLocales()
  {
    var states = GetHudDisplayStates();
    var locales = new string[states.Length];

    for (var i = 0; i < states.Length; i++) locales[i] = Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_HUD_POSITION + "-" + states[i].ToLower());
    return locales;
  }

  private string[] GetTimeDialogStatesLocales()
  {
    var states = GetTimeDisplayStates();
    var locales = new string[states.Length];
    
    for (int i = 0; i < states.Length; i++) locales[i] = Lang.Get(UiResources.CAPTION_SETTINGS_DIALOG_TIME_FORMAT + "-" + states[i].ToLower());
    return locales;
  }

  /// <summary>
  /// Enum.GetNames returns names in order of their underlying values, which is the order shown in
  /// the dropdown.
  /// </summary>
  private string[] GetRiftDisplayStates()
  {
    return Enum.GetNames(typeof(RiftDisplayState));
  }

  private string[] GetHudDisplayStates()
  {
    return Enum.GetNames(typeof(HudDisplayState));
  }

  private string[] GetTimeDisplayStates()
  {
    return Enum.GetNames(typeof(TimeDisplayState));
  }

  /// <summary>
  /// Dropdown codes are enum names from GetNames, so Enum.Parse maps them back exactly. The
  /// selected flag is ignored, and the controller is notified only on close.
  /// </summary>
  private void OnTimeDisplayStateChanged(string code, bool selected)
  {
    TimeDisplayState selectedTimeDisplayState = (TimeDisplayState)Enum.Parse(typeof(TimeDisplayState), code);
    controller.ModSettings.TimeDisplayState = selectedTimeDisplayState;
  }

  private void OnHudDisplayStateChanged(string code, bool selected)
  {
    HudDisplayState selectedHudDisplayState = (HudDisplayState)Enum.Parse(typeof(HudDisplayState), code);
    controller.ModSettings.HudDisplayState = selectedHudDisplayState;
  }

  private void OnRiftDisplayStateChanged(string code, bool selected)
  {
    RiftDisplayState selectedRiftDisplayState = (RiftDisplayState)Enum.Parse(typeof(RiftDisplayState), code);
    controller.ModSettings.RiftDisplayState = selectedRiftDisplayState;
  }

  private void OnWindDisplayStateChanged(string code, bool selected)
  {
    WindDisplayState selectedWindDisplayState = (WindDisplayState)Enum.Parse(typeof(WindDisplayState), code);
    controller.ModSettings.WindDisplayState = selectedWindDisplayState;
  }

  private string[] GetWindDisplayStates()
  {
    return Enum.GetNames(typeof(WindDisplayState));
  }

  private void OnStormDialogStateChanged(string code, bool selected)
  {
    StormDialogDisplayState selectedShowStormDialogState = (StormDialogDisplayState)Enum.Parse(typeof(StormDialogDisplayState), code);
    controller.ModSettings.ShowStormDialogState = selectedShowStormDialogState;
  }

  private string[] GetStormDialogStates()
  {
    return Enum.GetNames(typeof(StormDialogDisplayState));
  }

  /// <summary>
  /// Switch handlers only set the matching ModSettings flag; nothing further happens until TryClose
  /// calls OnSettingsUpdated.
  /// </summary>
  private void OnToggleShowRealtime(bool value)
  {
    controller.ModSettings.IsRealtimeEnabled = value;
  }

  private void OnShowClaimedArea(bool value)
  {
    controller.ModSettings.IsClaimDisplayEnabled = value;
  }

  private void OnToggleShowOnlinePlayer(bool value)
  {
    controller.ModSettings.IsOnlinePlayersDisplayEnabled = value;

  }

  private void OnToggleSeason(bool value)
  {
    controller.ModSettings.IsSeasonEnabled = value;
  }

  private void OnToggleTemperature(bool value)
  {
    controller.ModSettings.IsTemperatureEnabled = value;
  }

  private void OnToggleDate(bool value)
  {
    controller.ModSettings.IsDateEnabled = value;
  }
  private void OnToggleTime(bool value)
  {
    controller.ModSettings.IsTimeEnabled = value;
  }

  private void OnToggleRoomIndicator(bool value)
  {
    controller.ModSettings.IsRoomIndicatorEnabled = value;
  }

  private void OnToggleFahrenheit(bool value)
  {
    controller.ModSettings.ShowTemperatureAsFahrenheit = value;
  }

  /// <summary>
  /// Closing through the title bar goes via TryClose, so the settings update fires there too.
  /// </summary>
  private void OnTitleBarClose()
  {
    TryClose();
  }

  /// <summary>
  /// Hotkey handler that flips between open and closed and returns true in both cases.
  /// </summary>
  internal bool ToggleVisible(KeyCombination keyCombination)
  {
    if (base.IsOpened())
    {
      TryClose();
    }
    else
    {
      TryOpen();
    }

    return true;
  }

  /// <summary>
  /// Order matters: RenderDialog must create the composer before LoadControllerSettings reads
  /// widgets from it, and both run before base.TryOpen shows the dialog, so it never appears with
  /// default values.
  /// </summary>
  public override bool TryOpen()
  {
    this.RenderDialog();
    this.LoadControllerSettings();
    return base.TryOpen();
  }

  /// <summary>
  /// Notifies the controller before the base close on every close path, hotkey and title bar
  /// included, even when nothing was changed.
  /// </summary>
  public override bool TryClose()
  {
    this.controller.OnSettingsUpdated();
    return base.TryClose();
  }

  /// <summary>
  /// Widgets are found by the string keys given in RenderDialog, so renaming a key means changing
  /// it in both places.
  /// </summary>
  private void LoadControllerSettings()
  {
    guiComposer.GetSwitch("ToggleSeason").On = controller.ModSettings.IsSeasonEnabled;
    guiComposer.GetSwitch("ToggleTemperature").On = controller.ModSettings.IsTemperatureEnabled;
    guiComposer.GetSwitch("ToggleFahrenheit").On = controller.ModSettings.ShowTemperatureAsFahrenheit;
    guiComposer.GetSwitch("ToggleDateEnabled").On = controller.ModSettings.IsDateEnabled;
    guiComposer.GetSwitch("ToggleTimeEnabled").On = controller.ModSettings.IsTimeEnabled;
    guiComposer.GetSwitch("ToggleRoomIndicator").On = controller.ModSettings.IsRoomIndicatorEnabled;
    guiComposer.GetSwitch("ToggleShowOnlinePlayer").On = controller.ModSettings.IsOnlinePlayersDisplayEnabled;
    guiComposer.GetSwitch("ToggleShowClaimedArea").On = controller.ModSettings.IsClaimDisplayEnabled;
    guiComposer.GetSwitch("ToggleShowRealtime").On = controller.ModSettings.IsRealtimeEnabled;
    // The dropdown index is the enum's integer value, which matches the option's position from
    // GetNames only while the enum values run 0, 1, 2 and so on without gaps.
    guiComposer.GetDropDown("ToggleShowWindDisplay").SetSelectedIndex((int) controller.ModSettings.WindDisplayState);
    guiComposer.GetDropDown("ToggleShowRiftDisplay").SetSelectedIndex((int) controller.ModSettings.RiftDisplayState);
    guiComposer.GetDropDown("ToggleStormDialogState")
      .SetSelectedIndex((int) controller.ModSettings.ShowStormDialogState);
    guiComposer.GetDropDown("ToggleTimeDisplayState").SetSelectedIndex((int)controller.ModSettings.TimeDisplayState);
    guiComposer.GetDropDown("HUDPositionDropdown")
      .SetSelectedIndex((int) controller.ModSettings.HudDisplayState);
  }
}
