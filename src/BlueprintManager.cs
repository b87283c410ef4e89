using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Handles the blueprint visualizations that hover over the mouse
///
/// The actual rotation should be done by the action itself, and the managers ObjectController for visual representation of a specific object.
/// That way we can support all sorts of different rotations / visualizations.
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject)]
public class BlueprintManager : MonoBehaviour
{
    [Inject] private InputManager inputManager;

    /// <summary>
    /// Blueprint shown before item is built
    /// </summary>
    public GameObject blueprint;

    private int rotation;

    public void Update()
    {
        // The blueprint is created before it is updated, so a new blueprint is positioned in the
        // same frame it appears.
        CreateBlueprintIfPossible();
        UpdateBlueprint();
    }

    private void UpdateBlueprint()
    {
        // Update blueprint visualisation
        if (blueprint != null && inputManager != null && inputManager.currentAction != null)
        {
            inputManager.currentAction.UpdateBlueprint(blueprint);

            // The action's UpdateBlueprint may destroy or drop the blueprint, so it is checked
            // again before the transform is touched.
            if (blueprint == null) return;

            var t = blueprint.transform;

            // Only the yaw is set here; the rotation is an angle in degrees around the up axis.
            if (t != null) t.rotation = Quaternion.Euler(0f, rotation, 0f);

            if (inputManager == null) throw new System.NullReferenceException(nameof(inputManager));
            if (inputManager.currentAction == null) throw new System.NullReferenceException(nameof(inputManager.currentAction));
            inputManager.currentAction.UpdateBlueprintPosition(blueprint, MouseController.cursorpos);
        }
    }

    private void CreateBlueprintIfPossible()
    {
        // Create blueprint
        if (blueprint == null && inputManager != null && inputManager.currentAction != null)
            blueprint = inputManager.currentAction.CreateCursorObject();
    }

    public void Clear()
    {
        if (blueprint != null)
        {
            // The blueprint is handed to lastAction for clearing, since currentAction may already
            // have changed by the time Clear runs.
            if (inputManager != null && inputManager.lastAction != null)
                inputManager.lastAction.ClearBlueprint(blueprint);

            if (blueprint != null)
                Destroy(blueprint);

            // Reset so the next Update creates a fresh blueprint from the current action.
            blueprint = null;
        }
    }

    /// <summary>
    /// Stored only; it is applied to the blueprint on the next Update.
    /// </summary>
    public void SetRotation(int _rotation) { rotation = _rotation; }
}
