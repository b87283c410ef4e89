/*
 * Steers the world-map camera toward a target point moved by mouse drags, screen-edge hovering and
 * scroll keys. Each Update eases cameraSpeed toward the gap between target and position and
 * advances position. It then places the camera at that position plus height with a fixed rotation.
 * After that it applies input to target and clamps target to the limits.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class WorldMapCameraController : MonoBehaviour
{
    [Inject] [NotNull] private InputUtil inputUtil;
    [Inject] [NotNull] private PlayerSettings playerSettings;

    private const float MouseBorderScrollBorder = 0.05f;
    public float cameraAcceleration = 0.05f;
    public float MouseBorderScrollSpeed = 3;
    public float height = 1;
    public float cameraspeedfactor = 5;
    public float directadapt = 0.5f;
    public float angle = 90;
    public float angleY = 10;
    public float limitx = 10;
    public float limity_low;
    public float limity_high = 10;
    /// <summary>
    /// A horizontal plane at y = 0.5; drags are measured where the mouse ray meets it.
    /// </summary>
    private readonly Plane plane = new(Vector3.up, Vector3.up * 0.5f);
    public Vector3 position;
    public Vector3 target;
    public Vector3 cameraSpeed;
    private Vector3 dragstart;
    private Canvas canvas;
    private EventSystem eventSystem;

    void Start()
    {
        eventSystem = FindObjectOfType<EventSystem>();
        canvas = FindObjectOfType<Canvas>();
    }

    void Update()
    {
        // With an acceleration of 0.05, the speed closes 5% of its gap to the remaining offset
        // each frame, so the camera lags the target and then settles.
        cameraSpeed = Vector3.Lerp(cameraSpeed, target - position, cameraAcceleration);
        position += cameraspeedfactor * Time.deltaTime * cameraSpeed;

        if (this == null)
        {
            throw new System.NullReferenceException("this");
        }

        if (transform == null)
        {
            throw new System.NullReferenceException(nameof(transform));
        }

        transform.position = position + Vector3.up * height;
        transform.rotation = Quaternion.Euler(angle, angleY, 0);

        var ray = this.GetComponentNotNull<Camera>().ScreenPointToRay(Input.mousePosition);

        if (plane.Raycast(ray, out var enter))
        {
            var hitPoint = ray.GetPoint(enter);

            // Pressing any of the three buttons records the drag anchor.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                dragstart = hitPoint;
            }

            if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
            {
                // The target moves opposite to the per-frame pointer motion, scaled by
                // directadapt, so the map follows the cursor. Resetting dragstart keeps each delta
                // per-frame.
                var v5 = (hitPoint - dragstart);
                target = target - v5 * directadapt;
                dragstart = hitPoint;
            }
        }

        processMouseBorderScroll();
        processKeyScroll();
        // Clamping runs after all input, keeping x in [-limitx, limitx] and z in [limity_low,
        // limity_high].
        if (target.x < -limitx)
        {
            target.x = -limitx;
        }

        if (target.x > limitx)
        {
            target.x = limitx;
        }

        if (target.z < limity_low)
        {
            target.z = limity_low;
        }

        if (target.z > limity_high)
        {
            target.z = limity_high;
        }
    }

    private void processKeyScroll()
    {
        // Keys use the same speed as border scrolling.
        if (Input.GetButton("ScrollUp"))
        {
            target.z += MouseBorderScrollSpeed * Time.deltaTime;
        }

        if (Input.GetButton("ScrollDown"))
        {
            target.z -= MouseBorderScrollSpeed * Time.deltaTime;
        }

        if (Input.GetButton("ScrollLeft"))
        {
            target.x -= MouseBorderScrollSpeed * Time.deltaTime;
        }


        if (Input.GetButton("ScrollRight"))
        {
            target.x += MouseBorderScrollSpeed * Time.deltaTime;
        }
    }

    private void processMouseBorderScroll()
    {
        if (canvas == null || !playerSettings.BorderScroll) return;
        var rectTransform = canvas.GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            throw new System.ArgumentNullException("rectTransform");
        }

        var ghw = rectTransform.rect.width;
        var ghh = rectTransform.rect.height;
        // Dividing by the scale factor and the canvas size gives the mouse position as a 0–1
        // fraction of the screen.
        var v1 = new Vector2(Input.mousePosition.x / canvas.scaleFactor / ghw,
            Input.mousePosition.y / canvas.scaleFactor / ghh);
        ProcessMouseMove(v1.x, v1.y);
    }

    private void ProcessMouseMove(float x, float y)
    {
        // No edge scrolling while the mouse is off screen or over UI.
        if (!inputUtil.MouseOnScreen()) return;
        if (eventSystem == null || eventSystem.IsPointerOverGameObject()) return;

        {
            if (x < MouseBorderScrollBorder)
            {
                target.x -= MouseBorderScrollSpeed * Time.deltaTime;
            }

            if (x > 1 - MouseBorderScrollBorder)
            {
                target.x += MouseBorderScrollSpeed * Time.deltaTime;
            }

            // The vertical band is scaled by the aspect ratio so it is as many pixels thick as the
            // horizontal one. On a 1920×1080 screen both are 96 pixels.
            if (y < MouseBorderScrollBorder * Screen.width / Screen.height)
            {
                target.z -= MouseBorderScrollSpeed * Time.deltaTime;
            }

            if (y > 1 - MouseBorderScrollBorder * Screen.width / Screen.height)
            {
                target.z += MouseBorderScrollSpeed * Time.deltaTime;
            }
        }
    }
}
