/*
 * Shows five priority buttons and a pause button for the selected priority owner. Each highlight
 * compares the owner's priority with the button's value, refreshed on a new selection or on
 * PriorityChanged. Clicking a button sets that value and fires PriorityChanged.
 */
using JetBrains.Annotations;

public class PriorityIPC : AbstractIPC
{
    public IPriorityOwner selectedPriorityOwner;

    public override void Initialize([CanBeNull] object o)
    {
        selectedPriorityOwner = o as IPriorityOwner;
    }

    public override void UpdateUI()
    {
        uiRepo.Label(gameObject).UIText(localization.Get("UI.Priority"));
        var container = uiRepo.IconGridContainer(gameObject, 1, 6);
        // For index i the icon is "level" plus (5 − i) and the tooltip number is i + 1, so i = 0
        // gives "level5" and tooltip 1, and i = 4 gives "level1" and tooltip 5. The stored
        // priority is i itself.
        for (var i = 0; i < 5; i++)
        {
            var idx = i;
            uiRepo.ButtonIcon(container).
                 UIIcon("level" + (5 - i)).
                 UITooltip("UI.Priority.Tooltip" + (i + 1)).
                 UIHighlighted(() => IsActive(idx), typeof(Signal.InfoPanelNewSelection), typeof(Signal.PriorityChanged)).
                 UIAction(() => SetActive(idx));
        }
        // Priority −1 stands for the paused (disabled) state.
        uiRepo.ButtonIcon(container).
             UIIcon("Pause").
             UITooltip("UI.Priority.TooltipDisabled").
             UIHighlighted(() => IsActive(-1), typeof(Signal.InfoPanelNewSelection), typeof(Signal.PriorityChanged)).
             UIAction(() => SetActive(-1));
    }

    private bool IsActive(int i)
    {
        // IsNotNull is used instead of a plain null check on the interface reference.
        return ExtGameObject.IsNotNull(selectedPriorityOwner) && selectedPriorityOwner.GetPriority() == i;
    }

    private void SetActive(int i)
    {
        if (ExtGameObject.IsNull(selectedPriorityOwner)) return;
        selectedPriorityOwner.SetPriority(i);
        signalBus.Fire(new Signal.PriorityChanged());
    }
}
