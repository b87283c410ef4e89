using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Cinematic camera, toggled by the CinematicCamera hotkey: while on, the camera target pans
/// slowly across the map.
/// </summary>
[Bind(Bind.From.ComponentInHierarchy)]
public class CinematicCameraController : MonoBehaviour
{
    [InjectOptional] [CanBeNull] private CameraTarget cameraTarget;

    public bool active;
    /// <summary>
    /// Tiles per second.
    /// </summary>
    public float panSpeed = 0.5f;

    public void KeyPress()
    {
        active = !active;
    }

    private void Update()
    {
        if (!active || cameraTarget == null) return;
        var p = cameraTarget.transform.position;
        cameraTarget.Set(p.x + panSpeed * Time.unscaledDeltaTime, p.z);
    }
}
