/*
 * In debug mode, a press of the DebugReveal button outside demo builds reveals the whole world
 * map. It sets the static Override flag, reinitialises the fog-of-war controller with true, and
 * enables the tooltip shower on every island selector found in the scene.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class WorldMapFogOfWarRevealer : MonoBehaviour
{
    [Inject] [NotNull] private DebugModeState debugMode;
    
    public static bool Override;
    
    // Update is called once per frame
    void Update()
    {
        // All three conditions must hold. Demo builds ignore the button even in debug mode.
        if (debugMode && Input.GetButtonDown("DebugReveal") && !DemoState.DEMO)
        {
            // Override is static, so it stays set after this object is gone, and other code can
            // read it without a reference.
            Override = true;
            var wmfogofwarcontroller = FindObjectOfType<WMFogOfWarController>();
            // The fog controller is looked up on each press rather than cached. If none exists,
            // only the flag and the tooltips change.
            if (wmfogofwarcontroller != null) wmfogofwarcontroller.Initialise(true);
            var islandselectors = FindObjectsOfType<IslandMouseSelector>();
            if (islandselectors != null)
            {
                foreach (var islandselector in islandselectors)
                {
                    // Tooltips are turned on for each island selector that has a ToolTipShower, so
                    // hovering shows island info.
                    var shower = (islandselector).GetComponent<ToolTipShower>();
                    if (shower != null)
                    {
                        shower.enabled = true;
                    }
                }
            }
        }
    }
}
