using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Offers a button that destroys the selected ore vein and then clears the selection.
/// </summary>
public class VeinIPC : AbstractIPC
{
    /// <summary>
    /// Static, so the last vein given to any instance is the one destroyed.
    /// </summary>
    static VeinCC selectedVein;
    [NotNull] [Inject] SelectionController selectionController;
    [NotNull] [Inject] ObjectDestroyer objectDestroyer;

    public override void Initialize([CanBeNull] object o)
    {
        selectedVein = o as VeinCC;
    }

    public override void UpdateUI()
    {
        uiRepo.ButtonLabelIcon(gameObject).UIText(localization.Get("UI.Vein.Destroy")).UIAction(DestroyVein).UIIcon("wreckingball");
    }

    void DestroyVein()
    {

        if (selectedVein != null)
        {
            objectDestroyer.Destroy(selectedVein.gameObject, true);
        }

        // Selection is cleared even when no vein was selected.
        selectionController.ClearSelection();

    }
}
