/*
 * Turns mouse input into camera movement, hover tracking, selection and right-click commands, and
 * does nothing until the world reports it is finished. Each frame, Update runs border scrolling,
 * stops early when the pointer is over UI, then handles wheel zoom and a manual physics step. It
 * then projects the cursor onto the world to find the hover tile and object, and turns an armed
 * left-button release into a rectangle, area, object or tile selection. The left press sets the
 * static mousearmed flag and records screenMouseDragStart and screenDragActive; the release and
 * OnGUI's drag outline both read them. Hover results sit in public and static fields, and
 * DragProcessor, RightClickProcessor and MouseHoverObjectArrow read them.
 */
using System;
using System.Linq;
using Cinemachine;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, false, "ui/MouseController", scene: 1)]
public class MouseController : MonoBehaviour
{
    /// <summary>
    /// Set to null at the start of each hit check and refilled by CheckForHitObjects, so it holds
    /// only what is under the cursor this frame.
    /// </summary>
    public GameObject hoverobject;

    [CanBeNull]
    public Tile hovertile;

    public static Vector3 screencenterposition;

    public static Vector3             cursorpos;
    public static Vector3             correctedHoverPosition;
    private       Canvas              canvas;
    /// <summary>
    /// Counts armed left releases on the current hover tile and is reset when the tile changes; its
    /// parity alternates zone and building clicks between the tile or building and the hover
    /// object.
    /// </summary>
    private       int                 clickcount;
    /// <summary>
    /// Frame counter; the check at the physics step reads it before the post-increment at the
    /// screen-centre step, so both "% 5" and "% 10" test the same value in a frame.
    /// </summary>
    private       int                 counter;
    [Inject] [NotNull] private SelectionController selectionController;
    [Inject] [NotNull]  private WorldController worldController;
    public        Rect                hoverRect;
    [Inject] [NotNull] private RightClickProcessor rightClickProcessor;
    [Inject] [NotNull] private CameraController cameraController;
    [Inject] [NotNull] private CameraTarget               cameraTarget;
    [Inject] [NotNull] private CameraFrustumToWorldConverter frustumToWorldConverter;
    [Inject] [NotNull] private DragProcessor                 dragProcessor;
    [Inject] [NotNull] private InputUtil                     inputUtil;
    [Inject] [NotNull] private InputManager                  inputManager;
    [Inject] [NotNull] private SignalBus signalBus;
    [InjectOptional] private UIRepo uiRepo;
    // ReSharper disable once NotNullMemberIsNotInitialized
    [NotNull] private EventSystem eventSystem;

    private void Start()
    {
        // Stays null when no object named "Canvas" exists, and border scrolling is then skipped.
        canvas    = GameObject.Find("Canvas")?.GetComponent<Canvas>();
        var currentEventSystem = EventSystem.current;
        // Update calls IsPointerOverGameObject on this every frame, so a missing EventSystem stops
        // the component here instead.
        if (currentEventSystem == null) throw new NullReferenceException("temp");
        eventSystem = currentEventSystem;
    }

    /// <summary>
    /// Static, so it is shared by every instance; true from a qualifying left press until the next
    /// left release.
    /// </summary>
    private static bool mousearmed = false;
    private Vector3     screenMouseDragStart;
    private bool        screenDragActive = false;


    private void Update()
    {
        if (!worldController.IsFinished) return;
        // Runs before the UI check, so edge scrolling still works while the cursor is over UI.
        processMouseBorderScroll();
        if (eventSystem.IsPointerOverGameObject())
        {
            // mouse is over something in UI
            if (Input.GetMouseButtonUp(0)) mousearmed = false;
            return;
        }

        processMouseWheel();

        // Physics is stepped manually only on frames that need fresh hits: an armed release, a
        // right click, a held left button, or every fifth frame. The step is at least 0.01 s, so a
        // zero deltaTime still advances the simulation.
        if ((Input.GetMouseButtonUp(0) && mousearmed) || inputUtil.RightClick() || Input.GetMouseButton(0) ||
            counter % 5 == 0)
        {
            Physics.Simulate(Mathf.Max(Time.deltaTime, 0.01f));
        }

        var oldTile = hovertile;
        // Writes both cursorpos and hovertile through ref from the current mouse position.
        frustumToWorldConverter.ConvertMouseToPlaneposition(ref cursorpos, ref hovertile);
        if (hovertile != oldTile)
        {
            clickcount = 0;
            signalBus.Fire<Signal.HoverTileChanged>();
        }

        if (counter++ % 10                             == 0)
            frustumToWorldConverter.ConvertMouseToScreenCenter(ref screencenterposition);

        hoverobject = null;
        frustumToWorldConverter.CheckForHitObjects(clickcount, ref hoverobject, out GameObject colliderobject);
        // Two release paths exist: one creates a selection, and a release that was not armed does
        // nothing here.
        if (Input.GetMouseButtonUp(0) && mousearmed)
        {
            clickcount++;
            mousearmed = false;
            // selection
            if (screenDragActive && (screenMouseDragStart - Input.mousePosition).sqrMagnitude > 10)
            {
                // Y is flipped into top-down space for the min/max and flipped back in the rect;
                // with height 1000, start y 800 and end y 600, miny = 200 and maxy = 400, giving a
                // rect from y 600 to 800.
                float minx = Mathf.Min(screenMouseDragStart.x, Input.mousePosition.x);
                float miny = Mathf.Min(Screen.height - screenMouseDragStart.y, Screen.height - Input.mousePosition.y);
                float maxx = Mathf.Max(screenMouseDragStart.x, Input.mousePosition.x);
                float maxy = Mathf.Max(Screen.height - screenMouseDragStart.y, Screen.height - Input.mousePosition.y);
                selectionController.SelectScreenRect(Rect.MinMaxRect(minx, Screen.height - maxy, maxx, Screen.height - miny));
            }
            else if (dragProcessor.IsSelecting(cursorpos))
            {
                // hoverRect was filled by dragProcessor.Process on earlier frames through its ref
                // parameter.
                selectionController.SelectArea(hoverRect);
            }
            else
            {
                // Objects with actor, carriage or locomotive info take priority over whatever tile
                // they stand on.
                if (hoverobject  != null &&
                    hoverobject.HasMeta() && (
                        hoverobject.GetObjectType().actorInfo          != null ||
                        hoverobject.GetObjectType().carriageInfo       != null ||
                        hoverobject.GetObjectType().locomotiveInfo != null
                    )) selectionController.SelectObject(hoverobject);
                else if (hovertile != null && hovertile.zone != null)
                {
                    // clickcount is incremented before this, so the first click on a zone tile (1,
                    // odd) selects the tile and the second (2) selects the hover object if there
                    // is one.
                    if (clickcount % 2 == 0 && hoverobject != null)
                        selectionController.SelectObject(hoverobject);
                    else
                        selectionController.SelectTile(hovertile);
                }
                else if (hovertile != null && hovertile.building != null && hovertile.building.HasMeta() &&
                         hovertile.building.GetObjectType().IsSelectable)
                {
                    // Same alternation for selectable buildings: odd clicks select the building,
                    // even clicks select the hover object.
                    if (clickcount % 2 == 0 && hoverobject != null)
                        selectionController.SelectObject(hoverobject);
                    else
                        selectionController.SelectObject(hovertile.building);
                }
                else if (hoverobject != null) selectionController.SelectObject(hoverobject);
                else selectionController.SelectTile(hovertile);
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            // Control held without an active action leaves the button unarmed, so that press will
            // not select on release.
            if (!inputUtil.control() || inputManager.currentAction != null)
            {
                mousearmed           = true;
                screenMouseDragStart = Input.mousePosition;
                // Rectangle dragging is enabled only when no input action is running and no modal
                // panel is open.
                screenDragActive     = inputManager.currentAction == null && ModalPanel.currentPanel == null;
            }
        }

        // When a collider was hit, its tile (converted to Vector3) replaces the raw plane
        // position.
        correctedHoverPosition = colliderobject != null ? (Vector3) colliderobject.GetTile() : cursorpos;
        // May rewrite cursorpos, hoverRect and hovertile through ref after the selection logic has
        // used them.
        dragProcessor.Process(ref cursorpos, correctedHoverPosition, ref hoverRect, ref hovertile);
        // A right click that ends a camera drag is not treated as a command.
        if (inputUtil.RightClick() && !dragProcessor.cameradraggingInProgress)
            rightClickProcessor.ProcessRightClick(hoverobject, hovertile);
    }


    /// <summary>
    /// Normalises the mouse position to 0..1 of the canvas by dividing by scaleFactor and then by
    /// the canvas rect size; x 960 on a 1920-wide canvas with scale 1 gives 0.5.
    /// </summary>
    private void processMouseBorderScroll()
    {
        {
            if (canvas != null)
            {
                var rectTransform = canvas.GetComponent<RectTransform>();
                if (rectTransform == null)
                    throw new ArgumentNullException(nameof(rectTransform));
                var width = rectTransform.rect.width;
                var height = rectTransform.rect.height;
                var pos = new Vector2(
                    Input.mousePosition.x / canvas.scaleFactor / width,
                    Input.mousePosition.y / canvas.scaleFactor / height
                );

                cameraTarget.ProcessMouseMove(pos.x, pos.y);
            }
        }
    }

    private void processMouseWheel()
    {
        {
            // Ignores wheel noise below 0.01; the negation makes a positive wheel axis pass a
            // negative amount to AddZoom.
            if (Math.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0.01f)
                cameraController.AddZoom(                            -cameraController.mousewheelZoomIncrement * Input.GetAxis("Mouse ScrollWheel"));
        }
    }


    /// <summary>
    /// Draws the rubber-band rectangle while a screen drag is armed: four 2-pixel border strips at
    /// 0.8 alpha and a 0.2 alpha fill, tinted with ColorSelected. GUI space is top-down, so Y is
    /// flipped with Screen.height. Nothing is drawn without an injected UIRepo.
    /// </summary>
    private void OnGUI()
    {
        if (mousearmed && screenDragActive && uiRepo != null)
        {
            float minx = Mathf.Min(screenMouseDragStart.x, Input.mousePosition.x);
            float miny = Mathf.Min(Screen.height - screenMouseDragStart.y, Screen.height - Input.mousePosition.y);
            float maxx = Mathf.Max(screenMouseDragStart.x, Input.mousePosition.x);
            float maxy = Mathf.Max(Screen.height - screenMouseDragStart.y, Screen.height - Input.mousePosition.y);

            int    borderThinkness = 2;
            GUIStyle style             = new GUIStyle();
            style.normal.background = Texture2D.whiteTexture;
            GUI.color               = uiRepo.ColorSelected * new Color(1, 1, 1, 0.8f);

            GUI.Box(Rect.MinMaxRect(minx, miny, minx + borderThinkness, maxy), "", style);
            GUI.Box(Rect.MinMaxRect(maxx                  - borderThinkness, miny, maxx, maxy), "", style);
            GUI.Box(Rect.MinMaxRect(minx, miny, maxx,            miny + borderThinkness), "", style);
            GUI.Box(Rect.MinMaxRect(minx, maxy - borderThinkness, maxx,            maxy), "", style);
            GUI.color = uiRepo.ColorSelected * new Color(1, 1, 1, 0.2f);
            GUI.Box(Rect.MinMaxRect(minx, miny, maxx, maxy), "", style);
        }
    }
}
