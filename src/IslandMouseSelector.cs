/*
 * Makes a world-map island hoverable and clickable. Init adds a sphere collider and a tooltip that
 * lists the visible modifier descriptions and the map size. Each frame, Update casts a ray from
 * the mouse and shows or hides a marker spot and the tooltip popup depending on whether the ray
 * hits this collider; it skips the cast while the pointer is over UI. Holding the left button
 * while the tooltip is shown calls ProcessClick. For a reachable island, ProcessClick records it
 * as the current island and starts FadeOut, which pans the camera, fades in the loading screen and
 * loads the game loader scene, with SetupContainer preparing the campaign map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Zenject;
using Object = UnityEngine.Object;

public class IslandMouseSelector : MonoBehaviour
{
    [Inject] [NotNull] private GlobalInfo globalInfo;
    [Inject] [NotNull] private DiContainer diContainer;
    [Inject] [NotNull] private Localization localization;
    [Inject] [NotNull] private MapModifierRepo mapModifierRepo;
    [Inject] [NotNull] private ZenjectSceneLoader sceneLoader;
    [Inject] [NotNull] private LoadingScreenController loadingScreenController;

    /// <summary>
    /// True from ShowSpot until HideSpot, so the popup is created once per hover and clicks only
    /// count while it is open.
    /// </summary>
    private bool tooltipActive;
    /// <summary>
    /// Set by ProcessClick and never cleared here, so a held button or later clicks cannot start a
    /// second fade.
    /// </summary>
    private bool clicked;
    [NotNull] [CheckInjection] public Island island;
    [CanBeNull] private ToolTipShower toolTipShower;
    [NotNull] [CheckInjection] private SphereCollider sphereCollider;
    private GameObject spot;

    public void Init([NotNull] Island _island)
    {
        island = _island ?? throw new ArgumentNullException("_island");
        sphereCollider = diContainer.InstantiateComponent<SphereCollider>(gameObject);
        sphereCollider.radius = 35f;
        // The query is lazy, so the tooltip callback rebuilds it on each ToArray call. Modifiers
        // the repo cannot resolve are dropped, as are those with no visible ModifierInfo. Each
        // line is the icon between # marks followed by the localized description.
        var desc = island.scenarioInfo.Modifiers
            .Select(mapModifierRepo.Get)
            .Where(e => e != null)
            .Select(e => e.CI<ModifierInfo>())
            .Where(e => e is { Visible: true })
            .Select(e => $"#{e.Icon}# {localization.Get(e.Description)}");
        // Takes the first MapSizeInfo element among the resolved modifiers. For example, Size 64
        // turns the island name into "Name (64²)".
        var mapInfo = island.scenarioInfo.Modifiers
            .Select(mapModifierRepo.Get)
            .Where(e => e != null)
            .SelectMany(e => e.elements)
            .OfType<MapSizeInfo>()
            .FirstOrDefault(e => e != null);
        var islandName = island.name;
        if (mapInfo != null)
        {
            islandName += $" ({mapInfo.Size}²)";
        }

        toolTipShower = diContainer.InstantiateComponent<ToolTipShower>(gameObject);
        toolTipShower.Init(() => new ToolTipInfo(islandName, desc.ToArray()));
        // ShowSpot and HideSpot return early while the tooltip is disabled. An unvisited,
        // unreachable island therefore gets no spot or popup and cannot be clicked through Update,
        // unless the fog override is set.
        toolTipShower.enabled = island.visited || island.CanBeReached() || WorldMapFogOfWarRevealer.Override;
        InjectionChecker.CheckInjection(this);
    }

    void Update()
    {
        // Hides any open popup and skips the raycast, so clicks on UI do not reach the island.
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
        {
            if (tooltipActive)
            {
                HideSpot();
            }

            return;
        }

        if (Camera.current != null)
        {
            var mouseRay = Camera.current.ScreenPointToRay(Input.mousePosition);
            // Only the first 10 hits are kept, and Take limits the check to the entries actually
            // filled.
            var hits = new RaycastHit[10];
            var rayCastNonAlloc = Physics.RaycastNonAlloc(mouseRay, hits);
            var mouseOver = hits.Take(rayCastNonAlloc)
                .Any(r => r.collider == sphereCollider);
            if (mouseOver && !tooltipActive)
            {
                ShowSpot();
            }

            if (tooltipActive && !mouseOver)
            {
                HideSpot();
            }


            // GetMouseButton is true every frame while the button is held, so the clicked flag is
            // what keeps this one-shot.
            if (tooltipActive && Input.GetMouseButton(0) && !clicked)
            {
                ProcessClick();
            }
        }
    }

    private void HideSpot()
    {
        if (toolTipShower is null || toolTipShower.enabled is false)
        {
            return;
        }

        toolTipShower.ClosePopup();
        tooltipActive = false;
        if (spot != null)
        {
            spot.SetActive(false);
        }
    }

    private void ShowSpot()
    {
        if (toolTipShower is null || toolTipShower.enabled is false)
        {
            return;
        }

        if (spot == null)
        {
            // Created on the first hover only, attached to this island keeping its world position,
            // then placed 250 units above it locally.
            spot = Instantiate(Resources.Load<GameObject>("islands/IslandSpot"));
            if (spot == null)
            {
                throw new NullReferenceException("spot");
            }

            if (this == null)
            {
                throw new NullReferenceException("this");
            }

            if (gameObject == null)
            {
                throw new NullReferenceException("gameObject");
            }

            spot.SetParent(gameObject, true);
            if (spot.transform == null)
            {
                throw new NullReferenceException("spot.transform");
            }

            spot.transform.localPosition = Vector3.up * 250;
        }

        spot.SetActive(true);
        toolTipShower.Inject();
        toolTipShower.CreatePopup();
        tooltipActive = true;
    }

    public void ProcessClick()
    {
        // Nothing happens and clicked stays false, so a later click can retry.
        if (!island.CanBeReached())
        {
            return;
        }

        island.visited = true;
        clicked = true;
        if (globalInfo.worldMap == null)
        {
            throw new NullReferenceException("globalInfo.worldMap");
        }

        // The index into worldMap.islands; IndexOf gives -1 if the island is not in that list.
        globalInfo.currentIsland = globalInfo.worldMap.islands.IndexOf(island);
        WelmeraThreadDispatcher.Register(FadeOut());
    }

    private void LogStart([NotNull] string type)
    {
        // Analytics errors are logged rather than thrown, so the fade still runs.
        try
        {
            AnalyticsEvent.Custom("Start", new Dictionary<string, object>
            {
                {"type", type}
            });
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    System.Collections.IEnumerator FadeOut()
    {
        var loadingscreen = loadingScreenController.GetComponent<CanvasGroup>();
        LogStart("CampaignIsland");
        var Startpos = Vector3.zero;
        if (loadingscreen != null && loadingscreen.gameObject != null)
        {
            loadingscreen.gameObject.SetActive(true);

            // a grows by half the frame time, so the fade lasts about two seconds. The camera
            // eases by b = (a/1.5)^2.5, which at a = 1 is about 0.36, so it travels roughly a
            // third of the way toward the island. The camera controller is disabled so it stops
            // writing the camera position.
            for (float a = 0; a < 1; a += Time.deltaTime / 2)
            {
                var wc = FindObjectOfType<WorldMapCameraController>()
                    .NN(nameof(WorldMapCameraController));
                var cam = wc.GetComponent<Camera>();
                if (cam != null && cam.transform != null && this != null && transform != null)
                {
                    if (wc != null)
                    {
                        wc.enabled = false;
                    }

                    var b = Mathf.Pow(a / 1.5f, 2.5f);

                    // Vector3.zero marks an unset start, so the first frame's camera position
                    // becomes the fixed start point.
                    if (Vector3.zero == Startpos)
                    {
                        Startpos = cam.transform.position;
                    }

                    cam.transform.position = Vector3.Lerp(Startpos, transform.position, b);
                }

                if (loadingscreen != null)
                {
                    loadingscreen.alpha = a;
                }

                yield return null;
            }

            if (loadingscreen != null)
            {
                loadingscreen.alpha = 1;
            }

            // Without a loading-screen CanvasGroup, the fade and pan are skipped and the scene
            // loads at once.
            yield return null;
        }

        if (sceneLoader == null)
        {
            throw new NullReferenceException("sceneLoader");
        }

        // Shared bindings are buffered before the load and attached to the new scene's container
        // in SetupContainer.
        CodeReflectionBinder.BufferSharedBindings(null);
        sceneLoader.LoadSceneAsync(SceneNames.GameLoader, LoadSceneMode.Single, this.SetupContainer);
    }

    /// <summary>
    /// Passed to LoadSceneAsync as the extra-bindings callback, so it runs with the loaded scene's
    /// container. It clears the file name and builds the map from this island for a campaign game.
    /// </summary>
    private void SetupContainer([NotNull] DiContainer Container)
    {
        Debug.Log($"island.num = {island.num}");
        globalInfo.filename = null;
        globalInfo.MapToLoad = island.CreateMap();
        globalInfo.gameType = GlobalInfo.GameType.Campaign;
        CodeReflectionBinder.AttachSharedBindings(Container);
    }
}
