using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class GeneralHotkeyManager : MonoBehaviour
{
    [NotNull]
    [Inject]
    private InputUtil inputUtil;

    private void Update()
    {
        // GetKeyDown is true only on the frame Return is pressed, so holding Alt+Return flips fullscreen
        // once.
        if (inputUtil.alt() && Input.GetKeyDown("return"))
        {
            Screen.fullScreen = !Screen.fullScreen;
        }
    }
}
