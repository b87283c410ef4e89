/*
 * Lets the player switch an inspected building between enabled and paused. Initialize keeps the
 * object when it implements IDisableableBuilding. UpdateUI adds a title and a button whose text
 * and icon read that state, and clicking the button toggles it.
 */
#nullable enable

using JetBrains.Annotations;

public class DisableableBuildingIPC : AbstractIPC
{
  IDisableableBuilding? selectedBuilding;

  public override void Initialize([CanBeNull] object o)
  {
    selectedBuilding = o as IDisableableBuilding;
  }

  public override void UpdateUI()
  {
    uiRepo.Title(gameObject)
          .UIText(localization.Get("Building.Mode"))
          .UITooltip("Building.Mode");

    uiRepo.ButtonLabelIcon(gameObject)
          .UIText(GetText, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection))
          .UITooltip("Building.Mode")
          .UIIconName(GetIcon, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection), typeof(Signal.BuildingActivationChanged))
          .UIAction(ToggleMode);
  }

  void ToggleMode()
  {
    selectedBuilding?.ToggleBuildingEnabled();
    // The icon also listens to BuildingActivationChanged, so firing it here refreshes the icon at
    // once; the text waits for the next EverySecond or selection signal.
    signalBus.Fire<Signal.BuildingActivationChanged>();
  }

  [CanBeNull]
  string? GetIcon()
  {
    if (selectedBuilding == null) { return null; }

    return selectedBuilding.IsBuildingEnabled() ? "Right" : "Pause";
  }

  string GetText()
  {
    if (selectedBuilding == null) { return "?"; }

    return localization.Get("Building.Mode." + (selectedBuilding.IsBuildingEnabled() ? "Enabled" : "Disabled"));
  }
}
