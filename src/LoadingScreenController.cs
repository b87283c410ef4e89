/*
 * Drives the loading overlay. Start caches the CanvasGroup and calls Activate, which fills the
 * intro text from the map's visible modifiers plus a random tip and makes every layer opaque.
 * During loading, each LoadingPhaseChanged signal (subscribed in Initialize, dropped in Dispose)
 * and each direct Message call writes a phase label into textLoading and sets timeScale to 1.
 * Finish hands the FadeOut coroutine to WelmeraThreadDispatcher. FadeOut fades the text first,
 * then the whole overlay while the camera rises from height 1 back to its saved target, and
 * finally deactivates the object.
 */
using System;
using System.Collections;
using System.Linq;
using _base.Base.engine.Localization;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class LoadingScreenController : MonoBehaviour, IInitializable, IDisposable {
    public TextMeshProUGUI textLoading;

    public TextMeshProUGUI textIntro;

    public CanvasGroup textCanvas;

    [NotNull]
    CanvasGroup canvasGroup;

    /// <summary>
    /// Number of frames the text fade takes; with 60, alpha drops by 1/60 per frame, so the fade
    /// lasts about 60 frames.
    /// </summary>
    public float fadetextframes = 60f;

    /// <summary>
    /// Frame count for the second fade, of the whole overlay CanvasGroup, stepped the same way as
    /// fadetextframes.
    /// </summary>
    public float fadeframes = 90f;

    [NotNull] [Inject] Localization localization;

    [NotNull] [Inject] TipOfTheDayGenerator tipOfTheDayGenerator;
    [NotNull] [Inject] SignalBus signalBus;
    [NotNull] [Inject] FactionUtil factionUtil;

    /// <summary>
    /// Optional bindings; the methods below check each one for null and skip the camera or intro
    /// work when it is absent.
    /// </summary>
    [InjectOptional] MapSizeInfo mapSize;

    [InjectOptional] MapInfo mapInfo;

    [InjectOptional] CameraController cameraController;

    [InjectOptional] CameraTarget cameraTarget;

    /// <summary>
    /// When set, WaitForKeypress stops waiting even though no key was pressed.
    /// </summary>
    public bool overrideKeyPress = false;

    void Message([NotNull] Signal.LoadingPhaseChanged msg) {

        if (msg.name == null) {
            throw new NullReferenceException("msg.name");
        }

        Message(msg.name);
    }

    public void Message([NotNull] string msg) {
        // Unity's overloaded == is true for a destroyed component, so a signal that arrives after
        // the overlay is gone is ignored.
        if (this == null) {
            return;
        }

        Time.timeScale = 1;

        if (textLoading != null) {
            textLoading.text = msg;
        }
    }

    public void Activate() {
        if (this == null) {
            throw new NullReferenceException("this");
        }

        gameObject.SetActive(value: true);

        // TextForModifier returns null for hidden modifiers and for those without IntroText. The
        // remaining bold-title blocks and one random tip are handed to Cat with a "<br><br>"
        // separator.
        if (textIntro != null && mapInfo != null) {
            textIntro.text = mapInfo.CIs<ModifierInfo>()
                .Select(TextForModifier)
                .NotNull()
                .Concat(new[] {
                    tipOfTheDayGenerator.GetRandomTip()
                })
                .Cat("<br><br>");
        }

        if (canvasGroup != null) {
            canvasGroup.alpha = 1.0f;
        }

        if (textCanvas != null) {
            textCanvas.alpha = 1.0f;
        }

        if (textIntro != null) {
            textIntro.alpha = 1.0f;
        }
    }

    void Start() {
        // canvasGroup must be fetched before Activate, which sets its alpha.
        canvasGroup = gameObject.GetComponent<CanvasGroup>().NN("?");

        Activate();
    }

    [CanBeNull]
    string TextForModifier([NotNull] ModifierInfo mi) {
        if (mi.Visible && !string.IsNullOrEmpty(mi.IntroText)) {
            return "<b>" + localization.Get(mi.Description) + "</b><br>" + localization.Get(mi.IntroText);
        }

        return null;
    }

    public void Clear() {
        if (textLoading != null) {
            textLoading.text = "";
        }
    }

    public void Finish(bool loadedFromFile) {
        // The fade is a coroutine registered with WelmeraThreadDispatcher, so Finish returns
        // before the fade completes.
        WelmeraThreadDispatcher.Register(FadeOut(loadedFromFile));
    }

    IEnumerator FadeOut(bool loadedFromFile) {
        // Waits one frame before firing ForceVisibilityUpdate and touching the scene.
        yield return null;

        signalBus.Fire<Signal.ForceVisibilityUpdate>();

        if (this == null) {
            yield break;
        }

        if (gameObject == null) {
            yield break;
        }

        // Refreshes the cached CanvasGroup, which is needed below to stop blocking raycasts.
        canvasGroup = gameObject.GetComponent<CanvasGroup>().NN("?");

        // Only a fresh game moves the camera to the settlers; a game loaded from file skips this
        // step.
        if (!loadedFromFile) {
            FocusCameraOnSettlers();
        }

        // ht saves the camera's height target. The camera is snapped to height 1 while the text
        // fades, and ht is restored before the overlay fade, so the camera rises during that fade.
        var ht = 1f;

        if (cameraController != null) {
            ht = cameraController.heighttarget;
            cameraController.height = 1f;
            cameraController.heighttarget = 1f;
            cameraController.zoomSpeed = 1f;
        }

        var alpha = 1.0f;

        // Alpha starts at 1 and drops by 1/fadetextframes after each frame until it is no longer
        // positive, so the last alpha written is small but above zero.
        while (alpha > 0f) {
            if (this != null) {
                if (textCanvas != null) {
                    textCanvas.alpha = alpha;
                }

                if (textIntro != null) {
                    textIntro.alpha = alpha;
                }
            }

            yield return null;
            alpha -= 1.0f / fadetextframes;
        }

        if (canvasGroup == null) {
            throw new NullReferenceException(nameof(canvasGroup));
        }

        // From here the overlay no longer catches pointer input, although it is still drawn during
        // the second fade.
        canvasGroup.blocksRaycasts = false;

        var DayNight = FindObjectOfType<DayNight>();

        if (DayNight != null) {
            DayNight.adjustday = true;
        }

        if (cameraController != null) {
            cameraController.heighttarget = ht;
        }

        alpha = 1.0f;

        // Second fade, over fadeframes frames; it stops early if the controller has been
        // destroyed.
        while (alpha > 0) {
            if (this == null) {
                yield break;
            }

            if (gameObject != null) {
                gameObject.GetComponent<CanvasGroup>().NN("?").alpha = alpha;
            }

            yield return null;

            alpha -= 1.0f / fadeframes;
        }

        if (cameraController != null) {
            // zoomSpeed, held at 1 during both fades, is raised to 3 once they end.
            cameraController.zoomSpeed = 3f;
        }

        if (this != null && gameObject != null) {
            gameObject.SetActive(value: false);
        }
    }

    void FocusCameraOnSettlers() {
        // Centres the camera on the mean x/z position of player-faction entities; for example, x
        // values 10, 20 and 30 give 20. With no entities it uses the map centre, which is mapSize
        // cast to int and halved.
        if (cameraTarget != null && mapSize != null) {
            var sumX = factionUtil.All(Faction.Player)
                .Sum(e => e.SafePosition().x);

            var sumY = factionUtil.All(Faction.Player)
                .Sum(e => e.SafePosition().z);

            var length = factionUtil.All(Faction.Player)
                .Count;

            if (length == 0) {
                cameraTarget.Set((int)mapSize / 2f, (int)mapSize / 2f);
                Debug.LogWarning("No actors found to place camera.");
                return;
            }

            cameraTarget.Set(sumX / length, sumY / length);
        }
    }

    [NotNull]
    public IEnumerator WaitForKeypress() {
        Message(localization.Get("UI.PressAnyKey"));

        // The coroutine ends on the frame any key goes down, or once overrideKeyPress is set
        // elsewhere.
        while (!Input.anyKeyDown && !overrideKeyPress) {
            yield return null;
        }
    }

    [Inject]
    public void Initialize() {
        if (signalBus != null) {
            // Each loading phase name arrives here and is shown through Message; a signal with a
            // null name throws.
            signalBus.Subscribe<Signal.LoadingPhaseChanged>(Message);
        }
    }

    public void Dispose() {
        if (signalBus != null) {
            // TryUnsubscribe does not throw when no subscription exists.
            signalBus.TryUnsubscribe<Signal.LoadingPhaseChanged>(Message);
        }
    }
}
