using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// The game camera (on the GameObject with the Camera). It looks down at the CameraTarget from
/// height, which eases toward heighttarget at zoomSpeed; zooming changes heighttarget. It stands
/// turned about the target by the orbit's angle, CameraRotationSync.rotation.
/// </summary>
[Bind(Bind.From.ComponentInHierarchy)]
public class CameraController : MonoBehaviour
{
    [InjectOptional] [CanBeNull] private CameraTarget cameraTarget;

    public float height = 10;
    public float heighttarget = 10;
    public float minHeight = 1;
    public float maxHeight = 40;
    /// <summary>
    /// How fast height follows heighttarget (fraction per unscaled second).
    /// </summary>
    public float zoomSpeed = 3;
    /// <summary>
    /// Zoom per unit of the mouse wheel axis.
    /// </summary>
    public float mousewheelZoomIncrement = 1;
    /// <summary>
    /// Pitch of the camera in degrees.
    /// </summary>
    public float angle = 60;

    public bool depthOfFieldEnabled = true;
    /// <summary>
    /// Distance the depth of field keeps sharp: the distance to the target, 0 when off.
    /// </summary>
    public float focusDistance;

    /// <summary>
    /// Set once the player has zoomed that way (tutorial objective).
    /// </summary>
    public bool zoomedIn, zoomedOut;

    /// <summary>
    /// Relative zoom: negative zooms in, positive out; 1 doubles the height.
    /// </summary>
    public void AddZoom(float zoom)
    {
        if (zoom < 0) zoomedIn = true;
        if (zoom > 0) zoomedOut = true;
        heighttarget = Mathf.Clamp(heighttarget * (1 + zoom), minHeight, maxHeight);
    }

    /// <summary>
    /// Moves the target by a drag on the map plane.
    /// </summary>
    public void Drag(Vector3 direction)
    {
        if (cameraTarget == null) return;
        var p = cameraTarget.transform.position + direction;
        cameraTarget.Set(p.x, p.z);
    }

    public void UpdateDoF()
    {
        focusDistance = depthOfFieldEnabled ? height / Mathf.Sin(angle * Mathf.Deg2Rad) : 0;
    }

    private void LateUpdate()
    {
        height = Mathf.Lerp(height, heighttarget, Mathf.Clamp01(zoomSpeed * Time.unscaledDeltaTime));
        if (cameraTarget != null)
        {
            transform.rotation = Quaternion.Euler(angle, CameraRotationSync.rotation, 0);
            transform.position = cameraTarget.transform.position + Quaternion.Euler(0, CameraRotationSync.rotation, 0) * new Vector3(0, height, -height / Mathf.Tan(angle * Mathf.Deg2Rad));
        }

        UpdateDoF();
    }
}
