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
        // GetKey is true on every frame the keys are held, so holding Alt+Return flips fullscreen
        // repeatedly.
        if (inputUtil.alt() && Input.GetKey("return"))
        {
            Screen.fullScreen = !Screen.fullScreen;
        }
    }
}
