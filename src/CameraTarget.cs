using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// The point on the map the game camera looks at. Keys and the screen border scroll it, a drag or
/// a message moves it, and it can follow an object until it is moved by hand. It stays on the map.
/// </summary>
[Bind(Bind.From.ComponentInHierarchy)]
public class CameraTarget : MonoBehaviour
{
    [InjectOptional] [CanBeNull] private PlayerSettings playerSettings;
    [InjectOptional] [CanBeNull] private MapSizeInfo mapSize;

    /// <summary>
    /// Fraction of the screen at each edge where the pointer scrolls the map.
    /// </summary>
    private const float BorderWidth = 0.02f;

    [CanBeNull] private GameObject following;

    /// <summary>
    /// Set once the player has scrolled that way (tutorial objective).
    /// </summary>
    public bool scrolledUp, scrolledDown, scrolledLeft, scrolledRight;

    /// <summary>
    /// Tiles per second, from the ScrollSpeed setting.
    /// </summary>
    private float Speed => playerSettings?.ScrollSpeed.value ?? 7;

    public void Init()
    {
        following = null;
        Set(transform.position.x, transform.position.z);
    }

    /// <summary>
    /// Moves the target to map position (x, z) and stops following.
    /// </summary>
    public void Set(float x, float z)
    {
        following = null;
        MoveTo(x, z);
    }

    public void Follow([CanBeNull] GameObject go)
    {
        following = go.Real();
    }

    /// <summary>
    /// Follows the candidate after the one followed now (the first if none), cycling; null if there
    /// is none.
    /// </summary>
    [CanBeNull]
    public GameObject FollowNext([NotNull] IEnumerable<GameObject> candidates)
    {
        var list = candidates.Where(c => c.IsNotNull()).ToList();
        if (list.Count == 0) return null;
        var next = list[(list.IndexOf(following) + 1) % list.Count];
        Follow(next);
        return next;
    }

    /// <summary>
    /// Pointer position as a fraction of the screen; scrolls when it is at an edge and border
    /// scrolling is on.
    /// </summary>
    public void ProcessMouseMove(float x, float y)
    {
        if (playerSettings == null || !playerSettings.BorderScroll) return;
        if (x < BorderWidth) ScrollLeft();
        if (x > 1 - BorderWidth) ScrollRight();
        if (y < BorderWidth) ScrollDown();
        if (y > 1 - BorderWidth) ScrollUp();
    }

    public void ScrollUp()
    {
        scrolledUp = true;
        Scroll(0, 1);
    }

    public void ScrollDown()
    {
        scrolledDown = true;
        Scroll(0, -1);
    }

    public void ScrollLeft()
    {
        scrolledLeft = true;
        Scroll(-1, 0);
    }

    public void ScrollRight()
    {
        scrolledRight = true;
        Scroll(1, 0);
    }

    private void Scroll(float dx, float dz)
    {
        // Unscaled time, so scrolling works while the game is paused.
        var step = Speed * Time.unscaledDeltaTime;
        Set(transform.position.x + dx * step, transform.position.z + dz * step);
    }

    private void MoveTo(float x, float z)
    {
        if (mapSize != null)
        {
            x = Mathf.Clamp(x, 0, mapSize.Size - 1);
            z = Mathf.Clamp(z, 0, mapSize.Size - 1);
        }

        transform.position = new Vector3(x, transform.position.y, z);
    }

    private void LateUpdate()
    {
        // A destroyed object ends the following.
        if (following.IsNull())
        {
            following = null;
            return;
        }

        MoveTo(following.transform.position.x, following.transform.position.z);
    }
}
