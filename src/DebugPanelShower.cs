/*
 * Each frame, calls ActivatePanel on the debug panel when the "Debug" button is pressed, as long
 * as debug mode is on, the dependencies are set and demo mode is off.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DebugPanelShower : MonoBehaviour
{
    [Inject] private PlayerSettings settings;

    [Inject] private InputUtil inputUtil;

    [Inject] [NotNull] private DebugModeState debugMode;

    public DebugBuildPanel PanelDebug;

    // Update is called once per frame
    private void Update()
    {
        // debugMode is tested through its implicit bool conversion.
        if (this.settings != null && this.debugMode &&
            this.inputUtil != null && this.PanelDebug != null && !DemoState.DEMO)
        {
            if (Input.GetButtonDown("Debug"))
            {
                this.PanelDebug.ActivatePanel();
            }
        }
    }
}
