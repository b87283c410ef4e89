/*
 * Shows a toggle button for a picker's conveyor logistics mode. The icon ("check" or "close") and
 * the highlight both read the picker's current setting and refresh on DepotExitModeChanged.
 */
using JetBrains.Annotations;
using Zenject;

public class PickerConveyorLogisticsToggleIPC : AbstractIPC
{
    [Inject, NotNull] private ItemInfoTool itemInfoTool;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private GlobalInfo globalInfo;

    [CanBeNull] private IPicker picker;

    public override void Initialize([CanBeNull] object o)
    {
        picker = o as IPicker;
        // Fired on every Initialize so that existing buttons redraw for the newly selected picker.
        signalBus.Fire(new Signal.DepotExitModeChanged());
    }

    public override void UpdateUI()
    {
        uiRepo.ButtonLabelIcon(gameObject).
             UIText(localization.Get("UI.DepotExit.LogisticsMode")).
             UITooltip("UI.DepotExit.LogisticsMode").
             UIIconName(() => (picker != default && picker.GetConveyorLogistics()) ? "check" : "close", typeof(Signal.DepotExitModeChanged)).
             UIHighlighted(() => (picker != default && picker.GetConveyorLogistics()), typeof(Signal.DepotExitModeChanged)).
             UIAction(ToggleAutomation);
    }

    /// <summary>
    /// Flips the current setting and fires the signal so the icon and highlight update. It does
    /// nothing when no picker is set.
    /// </summary>
    private void ToggleAutomation()
    {
        if (picker != default)
        {
            picker.SetConveyorLogistics(!picker.GetConveyorLogistics());
            signalBus.Fire(new Signal.DepotExitModeChanged());
        }
    }
}
