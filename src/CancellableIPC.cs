/*
 * Shows a single cancel button in an info panel. Initialize keeps the given object only if it can
 * be cancelled by the UI. Pressing the button cancels that object, if any, and then always clears
 * the current selection.
 */
using JetBrains.Annotations;
using static ExtMetaGameObject;

public class CancellableIPC : AbstractIPC
{
    [Zenject.Inject, NotNull]
    private SelectionController selectionController;

    [CanBeNull]
    private static ICancelableByUI selectedObject;

    public override void Initialize([CanBeNull] object o)
    {
        selectedObject = o as ICancelableByUI;
    }

    public override void UpdateUI()
    {
        var btnGroup = uiRepo.IconGridContainer(gameObject, 1, 6);
        uiRepo.ButtonLabelIcon(btnGroup).UITooltip(() => new ToolTipInfo("UI.Cancel")).UIText(localization.Get("UI.Cancel")).UIAction(Cancel).UIIcon("Close");
    }

    private void Cancel()
    {
        if (selectedObject != default) selectedObject.Cancel();
        selectionController.ClearSelection();
    }
}
