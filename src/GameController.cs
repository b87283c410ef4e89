/*
 * Runs the in-game menu actions. Return to world map, restart and main menu each open a
 * confirmation dialog; on confirm, a coroutine is registered with WelmeraThreadDispatcher. That
 * coroutine marks the world as leaving, runs FadeOut to the end, fires ClearWorldRequest, buffers
 * shared bindings and loads the target scene in single mode. OnEnable enables the restart and
 * return buttons according to how the map was loaded. The remaining actions quit, toggle the
 * production target panel and open the bug reporter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class GameController : ModalPanel
{
    [Inject, NotNull] private ZenjectSceneLoader sceneLoader;
    [Inject, NotNull] private WelmeraButtonLockerHighlighter highlighter;
    [Inject, NotNull] private InputUtil inputUtil;
    [Inject, NotNull] private GlobalInfo globalInfo;
    [Inject, NotNull] private TagRepo tagRepo;
    [Inject, NotNull, ItemNotNull] private List<ActorCC> actorCollection;
    [InjectOptional] private WinLossTracker winLossTracker;
    [InjectOptional] private MapRestarter? mapRestarter;
    [InjectOptional] private WorldController? worldController;

    public GameObject RestartButton;
    public GameObject ReturnButton;
    public CanvasGroup fadeOutScreen;

    public override string ButtonID => null;

    private void OnEnable()
    {
        if (RestartButton != null)
        {
            Debug.Log("globalInfo.filename = " + globalInfo.filename);
            // Restart is enabled only when globalInfo has no filename and there is either no world
            // controller or one that was not loaded from file.
            var enabled = globalInfo.filename == null &&
                          (worldController == null || !worldController.loadedFromFile);
            RestartButton.GetComponentNotNull<WelmeraButton>()
                .SetButtonEnabled(enabled);
        }

        if (ReturnButton != null)
        {
            Debug.Log($"globalInfo.worldMap = {globalInfo.worldMap}");
            // Return is enabled only when there is a world map to return to.
            ReturnButton.GetComponentNotNull<WelmeraButton>()
                .SetButtonEnabled(globalInfo.worldMap != null);
        }
    }

    public void ReturnToWorldmap()
    {
        // Nothing runs until the player confirms; after that, the dispatcher drives the
        // fade-and-load coroutine over the following frames.
        ConfirmationController.Open(() => { WelmeraThreadDispatcher.Register(this.FadeOutReturnToWorldMap()); }, null,
            localization.Get("UI.Confirm.ReturnToWorldMap")
        );
    }

    public void RestartMap()
    {
        ConfirmationController.Open(() => { WelmeraThreadDispatcher.Register(this.FadeOutRestartMap()); }, null,
            localization.Get("UI.Confirm.Restart")
        );
    }

    public void GoToMainMenu()
    {
        ConfirmationController.Open(() => { WelmeraThreadDispatcher.Register(this.FadeOutMainMenu()); }, null,
            localization.Get("UI.Confirm.MainMenu")
        );
    }

    private IEnumerator FadeOutRestartMap()
    {
        if (worldController != null)
        {
            worldController.IsLeaving = true;
        }

        // LoadCargo is called with the current actors and tags before the fade and the scene
        // change, while those objects still exist.
        this.globalInfo.LoadCargo(this.actorCollection, this.tagRepo);

        // FadeOut is stepped by hand, one MoveNext per frame, so the code below runs only once the
        // fade has finished.
        var fadeout = this.FadeOut();
        while (fadeout.MoveNext())
        {
            yield return null;
        }

        // When MapRestarter is not bound, the error is logged and the reload still goes ahead.
        if (this.mapRestarter != null)
        {
            this.mapRestarter.Process();
        }
        else
        {
            Debug.LogException(new Exception("mapRestarter == null"));
        }

        // The world is cleared and the shared bindings buffered before the load starts.
        // AttachSharedBindings is passed as the extra-bindings callback, so the buffered bindings
        // are added to the new scene's container. Every exit path uses the same order.
        this.signalBus.Fire<Signal.ClearWorldRequest>();
        CodeReflectionBinder.BufferSharedBindings(null);
        this.sceneLoader.LoadSceneAsync(SceneNames.MainScene, LoadSceneMode.Single,
            CodeReflectionBinder.AttachSharedBindings);
    }

    private IEnumerator FadeOutReturnToWorldMap()
    {
        if (worldController != null)
        {
            worldController.IsLeaving = true;
        }

        var fadeout = this.FadeOut();
        while (fadeout.MoveNext())
        {
            yield return null;
        }

        // Tags later crash reports with this transition.
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("FadeOutReturnToWorldMap", "yes");

        try
        {
            // A currentIsland of -1 means there is no current island. Otherwise that island's
            // visited flag is cleared, and any error, such as a missing world map, is logged so
            // that the scene change still happens.
            if (globalInfo.currentIsland != -1)
            {
                if (globalInfo.worldMap == null)
                {
                    throw new NullReferenceException("globalInfo.worldMap");
                }

                globalInfo.worldMap.islands[globalInfo.currentIsland].visited = false;
            }
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }

        this.signalBus.Fire<Signal.ClearWorldRequest>();
        CodeReflectionBinder.BufferSharedBindings(null);
        this.sceneLoader.LoadSceneAsync(SceneNames.WorldMap, LoadSceneMode.Single,
            CodeReflectionBinder.AttachSharedBindings);
    }

    private IEnumerator FadeOutMainMenu()
    {
        if (worldController != null)
        {
            worldController.IsLeaving = true;
        }
        var fadeout = this.FadeOut();
        while (fadeout.MoveNext())
        {
            yield return null;
        }
        this.signalBus.Fire<Signal.ClearWorldRequest>();
        CodeReflectionBinder.BufferSharedBindings(null);
        this.sceneLoader.LoadSceneAsync(SceneNames.MainMenu, LoadSceneMode.Single,
            CodeReflectionBinder.AttachSharedBindings);
    }

    [NotNull]
    public IEnumerator FadeOut()
    {
        // The first yield puts off showing the fade screen by one frame.
        yield return null;
        if (this.fadeOutScreen != null)
        {
            this.fadeOutScreen.gameObject.SetActive(true);
        }

        // Opacity rises by 0.025 per frame, so the fade lasts about 40 frames. The last step ends
        // just under 1, so alpha is then set to exactly 1. Without a fade screen the loop still
        // takes the same number of frames.
        for (float opacity = 0.0f; opacity < 1f; opacity += 0.025f)
        {
            if (this.fadeOutScreen != null)
            {
                this.fadeOutScreen.alpha = opacity;
            }

            yield return null;
        }

        if (this.fadeOutScreen != null)
        {
            this.fadeOutScreen.alpha = 1.0f;
        }
    }

    public void QuitGame()
    {
        // With alt held, WelmeraThreadDispatcher.Clear runs before the quit confirmation opens.
        if (inputUtil.alt())
        {
            WelmeraThreadDispatcher.Clear();
        }

        // Application.Quit is the confirm action; Unity ignores it in the editor.
        ConfirmationController.Open(Application.Quit, null,
            localization.Get("UI.Confirm.Quit")
        );
    }

    public void ToggleProductionTarget()
    {
        // Toggles the tracker's visibility and sets the ProductionTarget highlight to match.
        // Without a tracker, the highlight is just turned off.
        if (winLossTracker != null && winLossTracker.gameObject != null)
        {
            bool active = !winLossTracker.gameObject.activeSelf;
            winLossTracker.gameObject.SetActive(active);
            highlighter.SetButtonHighlighted("ProductionTarget", active);
        }
        else
        {
            highlighter.SetButtonHighlighted("ProductionTarget", false);
        }
    }

    public void BugReport()
    {
        Debug.Log("Opening bug report tool.");
        // Searches the loaded scenes for the reporting script; if none is found, the exception
        // ends the action.
        var rr = FindObjectOfType<UserReportingScript>();
        if (rr == null)
        {
            throw new NullReferenceException(nameof(rr));
        }

        // Keys stay locked while the report is made, and the submitting listener unlocks them.
        // With no lockManager, no report is created.
        if (lockManager != null)
        {
            this.lockManager.SetKeysLocked(true);
            rr.CreateUserReport();
            rr.UserReportSubmitting.AddListener(
                () =>
                {
                    Debug.Log("Bug report sent!");
                    this.lockManager.SetKeysLocked(false);
                }
            );
        }
    }
}
