/*
 * Makes the camera follow the currently selected actor when the Follow button is pressed, or
 * passes null when no actor is selected.
 */
using UnityEngine;
using Zenject;

public class DoFollow : MonoBehaviour
{
    [Inject] private CameraTarget cameraTarget;

    public void Update()
    {
        if (Input.GetButtonDown("Follow"))
        {
            Execute();
        }
    }

    private void Execute()
    { 
        var actor = ToolAndTaskAndWorkshopPriorityIPC.selectedActor;
        cameraTarget.Follow(actor != null ? actor.gameObject : null);
    }
}
