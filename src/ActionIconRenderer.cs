/*
 * Draws the icon of the input manager's current action beside the mouse cursor each GUI pass, on a
 * dark translucent rounded frame. The frame texture is loaded once in Start, and OnGUI draws
 * nothing while there is no current action or it has no icon.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, scene: 1)]
public class ActionIconRenderer : MonoBehaviour
{
    [Inject] [NotNull] private InputManager inputManager;
    Texture2D texframe;

    void Start()
    {
        // Loaded once here so OnGUI does not look the frame texture up on every GUI event.
        texframe = IconTextureBuffer.Get("Rectangle-Rounded");
    }

    void OnGUI()
    {
        if (inputManager.currentAction != null && inputManager.currentAction.Icon() != null)
        {
            var tex = inputManager.currentAction.Icon();
            // The icon size scales with screen height: at 1080 pixels it is 67.5, and the margin
            // is about 5.06.
            var icsize = Screen.height / 16f;
            var margin = icsize * 0.075f;
            // The frame is drawn first and is larger by the margin on every side, so the icon
            // drawn next sits on top of it. GUI coordinates grow downward while
            // Input.mousePosition grows upward, hence Screen.height minus y.
            GUI.DrawTexture(
                new Rect(Input.mousePosition.x + icsize / 2 - margin, Screen.height - Input.mousePosition.y + icsize / 2 - margin,
                    icsize + 2 * margin, icsize + 2 * margin), texframe, ScaleMode.StretchToFill, true, 0,
                new Color(0f, 0f, 0f, 0.675f), 0f, 0f);
            GUI.DrawTexture(
                new Rect(Input.mousePosition.x + icsize / 2, Screen.height - Input.mousePosition.y + icsize / 2, icsize, icsize),
                tex, ScaleMode.StretchToFill);
        }
    }
}
