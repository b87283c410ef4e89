/*
 * Shows a marker above the object under the mouse. Once the world is finished, a hidden
 * "SelectionArrow" object is created the first time it is needed. Each frame the arrow is moved
 * above MouseController.hoverobject at the model height and shown. It is hidden when that object
 * is already selected, inactive, without meta, without a visible tile, or when UI is not active.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class MouseHoverObjectArrow : MonoBehaviour
{
    [Inject] [NotNull] private MouseController mouseController;
    [Inject] [NotNull] private SelectionController selectionController;
    [Inject] [NotNull] private SimpleObjectCreator simpleObjectCreator;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private WorldController worldController;

    private GameObject CurrentSelectionArrow;

    private void Update()
    {
        if (CurrentSelectionArrow == null && worldController.IsFinished)
        {
            CurrentSelectionArrow = simpleObjectCreator.Create(objectTypeRepo.Get("SelectionArrow"), 0, 0, 0, 0);
            CurrentSelectionArrow.SetActive(false);
        }

        if (CurrentSelectionArrow == null || CurrentSelectionArrow.transform == null) return;

        var hoverObject = mouseController.hoverobject;
            // Only used when a hover object qualifies; the value is replaced by that object's
            // model height.
            float height = 1;
        if (hoverObject != null && selectionController.SelectedObject != hoverObject && hoverObject.activeSelf &&
            hoverObject.HasMeta() && hoverObject.GetTile() != null && hoverObject.GetTile().visible &&
            InputManager.UIActive)

        {
            height = hoverObject.GetObjectType().modelInfo.Height;
            // Placed in world space at the object's position raised by its height, not parented,
            // so it is repositioned each frame.
            CurrentSelectionArrow.transform.position = hoverObject.SafePosition() + Vector3.up * height;
            CurrentSelectionArrow.SetActive(true);
        }
        else // when there is nothing to display, disable the arrows
        {
            CurrentSelectionArrow.SetActive(false);
        }
    }
}
