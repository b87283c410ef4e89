/*
 * Builds the game world when the scene starts, as one long coroutine that pumps each loading step
 * a frame at a time while firing loading-phase signals. The coroutine runs the loading queue, then
 * either restores a save named in GlobalInfo or generates a new map and its objectives. It then
 * combines meshes, waits for icon generation, and initializes info panels, harbour evaluation and
 * the settler screen. After the player's keypress it enables the camera, adds map money for new
 * maps, and Finish activates actors and settings. CameraRotationSync keeps several orbital cameras
 * at one shared horizontal angle: the master applies smoothed mouse drag, and the others copy its
 * angle each frame.
 */
using Cinemachine;
using JetBrains.Annotations;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, scene: 1)]
public class WorldController : MonoBehaviour
{
#pragma warning disable CS0649

    [Inject][NotNull] private LoadingScreenController loadingScreenController;
    [Inject][NotNull] private TileFactoryFromMapGeneration tileFactory;
    [Inject][NotNull] private GlobalInfo globalInfo;
    [Inject][NotNull] private PlayerSettingsWatchdog playerSettingsApplier;
    [Inject][NotNull] private InGameIconGenerator inGameIconGenerator;
    [Inject][NotNull] private ObjectiveWatchdog objectiveWatchdog;
    [Inject][NotNull] private DayNight dayNight;
    [Inject][NotNull] private SignalBus signalBus;
    [Inject][NotNull][ItemNotNull] private List<ActorCC> actors;
    [Inject][NotNull] private MapInfo mapInfo;
    [Inject][NotNull] private MapSizeInfo mapSizeInfo;
    [Inject][NotNull] private WelmeraButtonLockerHighlighter buttonLocker;
    [Inject][NotNull] private Localization localization;
    [Inject][NotNull] private ObjectMeshCombinerStarter meshCombiner;
    [Inject][NotNull] private AlreadyPlayedInfo alreadyPlayed;
    [Inject][NotNull] private InfoPanelController infoPanelController;
    [Inject][NotNull] private SettlerManagementScreen settlerManagementScreen;
    [Inject][NotNull] private HarbourPlacementEvaluator harbourPlacementEvaluator;
    [Inject][NotNull] private LoadingQueue loadingQueue;
    [Inject][NotNull] private DebugModeState debugModeState;
    [Inject][NotNull] private Recommendations.RecommendationSystemDisplay recommendationSystemDisplay;
    [Inject][NotNull] private CameraTarget cameraTarget;
    [InjectOptional] private ScreenPositionManager screenPositionManager;
    [InjectOptional] private GameSpeed gameSpeed;

#pragma warning restore CS0649

    public bool IsFinished = false;
    public bool IsLeaving = false;
    public bool loadedFromFile = false;

    /// <summary>
    /// Camera.main is captured at Start, so the same camera is disabled during loading and
    /// re-enabled after the keypress.
    /// </summary>
    private new Camera camera;

    private void Start()
    {
        // Clears the win flag that a previous map may have left set, before the new map's
        // loading is checked for a win; a loaded save sets it again from the save.
        globalInfo.won = false;

        camera = Camera.main;

        if (camera != null)
        {
            camera.enabled = false;
        }

        WelmeraThreadDispatcher.Register(BuildWorld());
    }

    IEnumerator BuildWorld()
    {
        yield return null;

        signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get("LoadingPhase.InitializingGame")));

        using (new SampleTimer("Load world"))
        {
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("DebugMode", debugModeState ? "yes" : "no");

            // Each nested enumerator is drained by calling MoveNext once per frame, so each
            // loading step spreads its work over frames while this coroutine yields.
            var taskLoad = loadingQueue.Execute();

            while(taskLoad.MoveNext())
            {
                yield return null;
            }

            // A non-null filename means a save is loaded; otherwise a new map is built by the tile
            // factory.
            if (globalInfo.filename != null)
            {
                UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("LoadedFromSave", "yes");

                var taskExecute = globalInfo.DeserializeGameState().Deserialize();

                while (taskExecute.MoveNext())
                {
                    yield return null;
                }

                // Clearing the filename makes the next world build generate a new map unless a
                // save is chosen again.
                globalInfo.filename = null;
                loadedFromFile = true;
            }
            else
            {
                UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("LoadedFromSave", "no");

                var taskExecute = tileFactory.BuildMap();
                
                while(taskExecute.MoveNext())
                {
                    yield return null;
                }


                // MoneyOnMapStart is captured before the AddMoneyInfo amounts are added after the
                // keypress, so it excludes them. For example, Money 100 with an AddMoneyInfo of 50
                // stores 100 here and ends at 150.
                globalInfo.MoneyOnMapStart = globalInfo.Money;
                objectiveWatchdog.CreateObjectivesForMap();
            }


            // Map-defined button locks apply only to a new map; a loaded save keeps whatever its
            // state restored.
            if (!loadedFromFile)
            {
                LockButtons();
            }

            signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get("LoadingPhase.CombineMeshes")));
            yield return null;
            var taskCombine = meshCombiner.StartAndWaitForCompletion();

            while (taskCombine.MoveNext())
            {
                yield return null;
            }

            yield return null;

            signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get("LoadingPhase.InitNavmesh")));
            yield return null;


            signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get("LoadingPhase.IconGeneration")));

            // Waits one frame at a time until the injected generator reference compares equal to
            // null; loading does not continue before that.
            while (inGameIconGenerator != null)
            {
                yield return null;
            }

            signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get("LoadingPhase.UIPanels")));

            var taskIPCInit = infoPanelController.Initialize();

            while(taskIPCInit.MoveNext())
            {
                yield return null;
            }

            signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get("LoadingPhase.HarbourPlacement")));
            // Harbour evaluation and the settler screen are set up only after the info panels have
            // finished initializing.
            harbourPlacementEvaluator.Initialize();

            settlerManagementScreen.CreateUI();
        }

        // Unused assets are released after the timed loading block and before waiting for the
        // player's keypress.
        Resources.UnloadUnusedAssets();

        var taskWait = loadingScreenController.WaitForKeypress();

        while(taskWait.MoveNext())
        {
            yield return null;
        }

        if (camera != null)
        {
            camera.enabled = true;
        }

        alreadyPlayed.SetAlreadyPlayed();

        // AddMoneyInfo amounts are added after the keypress, only for a new map; a loaded save
        // already holds them in its money.
        if (!loadedFromFile)
        {
            foreach (var mi in mapInfo.CIs<AddMoneyInfo>())
            {
                globalInfo.Money += mi.Amount;
            }
        }

        // Ambience positions are updated from the map size only when an AmbienceInitialiser is
        // present in the scene.
        FindObjectOfType<AmbienceInitialiser>()?.UpdatePositions(mapSizeInfo);

        Finish(loadedFromFile);
    }

    private void LockButtons()
    {
        // Disables each identifier listed by each LockButtonInfo of the map; null identifiers are
        // skipped.
        foreach (var button in mapInfo.CIs<LockButtonInfo>().SelectMany(lbi => lbi.Identifiers))
        {
            if (button != null)
            {
                buttonLocker.SetButtonEnabled(button, false);
            }
        }
    }

    private void Finish([UsedImplicitly] bool _loadedFromFile)
    {
        // For a loaded save, the camera target and day time are left as the deserialized state set
        // them.
        if (!_loadedFromFile)
        {
            cameraTarget.Init();
        }

        if (screenPositionManager != null)
        {
            screenPositionManager.Init();
        }

        if (dayNight && !_loadedFromFile)
        {
            // A new map starts at day time 0.5 with the cycle enabled.
            dayNight.time = 0.5f;
            dayNight.enabled = true;
        }


        // Actors are activated only here, after the map, UI panels and camera are ready.
        foreach (ActorCC actorCC in actors)
        {
            actorCC.Activate();
        }

        playerSettingsApplier.ApplyAll();

        signalBus.Fire<Signal.InvalidateLogisticsPaths>();

        loadingScreenController.Finish(loadedFromFile);
        if (gameSpeed != null)
        {
            gameSpeed.Set(1);
        }
        // IsFinished is set after the loading screen finishes and game speed is reset to 1, and
        // before the recommendation display starts.
        IsFinished = true;
        recommendationSystemDisplay.Init();
    }
}


public class CameraRotationSync : MonoBehaviour
{
    /// <summary>
    /// Each started instance is added here, and all of them share the static rotation.
    /// </summary>
    [NotNull] public static List<CameraRotationSync> instances = new List<CameraRotationSync>();
    [Inject][NotNull] private PlayerSettings settings;

    public CinemachineOrbitalTransposer cam;

    public bool master = false;
    public static float rotation;
    /// <summary>
    /// Because startrot is static, each Start overwrites it, and HasRotated compares every instance
    /// against the last camera to start.
    /// </summary>
    public static float startrot = 0;

    private float dampenedXAxis;

    private float lasttime;

    /// <summary>
    /// Counts as rotated once the orbital X axis differs from startrot by more than 0.1.
    /// </summary>
    public bool HasRotated => cam != null && Mathf.Abs(cam.m_XAxis.Value - startrot) > 0.1f;

    private void Start()
    {
        // Start throws if the object lacks a virtual camera with an orbital transposer.
        cam = this.GetComponent<CinemachineVirtualCamera>()?.GetCinemachineComponent<CinemachineOrbitalTransposer>();

        if (cam == null)
        {
            throw new NullReferenceException("cam");
        }
        startrot = cam.m_XAxis.Value;

        instances.Add(this);

        StartCoroutine(UpdateIndependentOfTime());
    }

    public void ForceUpdate(float rot)
    {
        // Sets only this camera. On a non-master the next loop pass overwrites it with the shared
        // rotation; on the master the value is then published as rotation.
        if (cam != null)
        {
            cam.m_XAxis.Value = rot;
        }
    }

    private IEnumerator UpdateIndependentOfTime()
    {
        // The loop ends once the component is destroyed, since a destroyed Unity object compares
        // equal to null.
        while (this != null)
        {
            if (cam == null)
            {
                yield break;
            }

            if (master)
            {
                // Drag rotation needs the RightDrag setting on and mouse button 2 held.
                if (settings != null && settings.RightDrag && Input.GetMouseButton(2))
                {
                    float val = Input.GetAxis("Mouse X");

                    // Each frame moves the smoothed value 30% toward the new input; from 0 with
                    // input 1 it goes to 0.3, then 0.51. The step uses unscaledDeltaTime times
                    // 100, so 0.3 over a 0.02 s frame adds 0.6, and pausing or time scaling does
                    // not block rotation.
                    dampenedXAxis = Mathf.Lerp(dampenedXAxis, val, 0.3f);
                    cam.m_XAxis.Value += dampenedXAxis * Time.unscaledDeltaTime * 100;
                }
                else
                {
                    // Releasing the button resets the smoothing to zero, so the next drag starts
                    // without leftover momentum.
                    dampenedXAxis = 0;
                }

                // The master publishes its angle, and each other instance copies it on its next
                // pass.
                rotation = cam.m_XAxis.Value;
            }
            else
            {
                cam.m_XAxis.Value = rotation;
            }

            yield return null;
        }
    }
}
