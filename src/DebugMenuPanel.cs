/*
 * Provides a debug panel of icon buttons. The DebugReveal button toggles it, but only while debug
 * mode is on. The panel is built on first use by cloning the win/loss tracker's objective group
 * prefab under that tracker. The Help and IntroText children are removed, and a grid of buttons is
 * added. Each button calls an injected service: forcing rain, advancing time, claiming land,
 * revealing the map, destroying actors or items, forcing a win, adding money, reloading or
 * switching languages, opening the sound debug panel, or emptying one need on every actor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class DebugMenuPanel : MonoBehaviour {
    [Inject][NotNull] private UIRepo uiRepo;
    [Inject][NotNull] private BorderController borderController;
    [Inject][NotNull] private MapRevealer mapRevealer;
    [Inject][NotNull] private TagRepo tagRepo;
    [Inject][NotNull] private ObjectiveWatchdog objectiveWatchdog;
    [Inject][NotNull] private ObjectDestroyer objectDestroyer;
    [Inject][NotNull] private List<ActorCC> actors;
    [Inject][NotNull] private DebugModeState debugMode;
    [Inject][NotNull] private LocalizationRepo localizationRepo;
    [Inject][NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject][NotNull] private GlobalInfo globalInfo;
    [Inject][NotNull] private ObjectTypeTextInfo objectTypeTextInfo;
    [Inject][NotNull] private KeyWordProcessor keyWordProcessor;
    [Inject][NotNull] private PlayerSettings settings;
    [Inject][NotNull] private WinLossTracker winLossTracker;
    [Inject][NotNull] private DebugSoundPanel debugSoundPanel;
    [Inject][NotNull] private NeedRepo needRepo;
    /// <summary>
    /// Optional, so it may be absent in scenes without a day/night cycle or rain.
    /// </summary>
    [InjectOptional] private DayNight dayNight;
    [InjectOptional] private RainScheduler rainScheduler;
    /// <summary>
    /// Language that was active before the first switch to English, so the toggle can switch back
    /// to it.
    /// </summary>
    private string lastLanguage;
    private GameObject Container;
    private bool active;

    private void Update() {
        if (Input.GetButtonDown("DebugReveal")) {
            // debugMode is used here as a bool condition, so the key does nothing outside debug
            // mode.
            if (debugMode) {
                active = !active;
                if (Container == null) { CreatePanel(); }

                if (Container == null) { throw new NullReferenceException(nameof(Container)); }

                Container.SetActive(active);
            }
        }
    }

    private void CreatePanel() {
        // The panel reuses the objective group prefab and is parented under the win/loss tracker.
        Container = Instantiate(winLossTracker.prefabObjectiveGroup, winLossTracker.transform).NN("waveGroup");
        Container.UIText("Debug:");
        var pad = Container.GetComponentNotNull<VerticalLayoutGroup>().padding;
        if (pad != null) { pad.bottom = 5; }

        AddButtons();
        if (Container == null) { throw new NullReferenceException(nameof(Container)); }

        var concon = Container.transform;
        if (concon != null) {
            var helpi = concon.Find("Help");
            if (helpi != null) { Destroy(helpi.gameObject); }

            var introi = concon.Find("IntroText");
            if (introi != null) { Destroy(introi.gameObject); }
        }

        if (Container != null) { FitterRemover.Setup(Container); }

        FitterRemover.Setup(winLossTracker.gameObject);
    }

    private void AddButtons() {
        if (Container == null) { throw new NullReferenceException("Con"); }

        var bg = uiRepo.IconGridContainer(Container, 2, cols: 8);
        // The grid is shifted 7 pixels left through negative padding.
        bg.GetComponentNotNull<GridLayoutGroup>().padding.NN().left = -7;
        uiRepo.ButtonIcon(bg).UIIcon("sun").UITooltip("Debug.forcerain")
                             .UIAction(() => { rainScheduler.ForceRain(); });
        uiRepo.ButtonIcon(bg).UIIcon("Time").UITooltip("Debug.time").UIAction(() => { dayNight.time += 0.1f; });
        uiRepo.ButtonIcon(bg).UIIcon("Size").UITooltip("Debug.claimall")
              .UIAction(() => { borderController.ClaimAll(); });
        uiRepo.ButtonIcon(bg).UIIcon("Compass").UITooltip("Debug.revealmap")
              .UIAction(() => { mapRevealer.RevealMap(); });
        uiRepo.ButtonIcon(bg).UIIcon("Enemy").UITooltip("Debug.killall").UIAction(() => {
                  // Loops over a copy, so any change to actors while objects are destroyed does
                  // not affect the loop.
                  var a = actors.ToList();
                  foreach (var actorCC in a) { objectDestroyer.Destroy(actorCC.gameObject, true); }
              });
        uiRepo.ButtonIcon(bg).UIIcon("item").UITooltip("Debug.clearitems").UIAction(() => {
                  var ts = tagRepo.Items.ToList();
                  foreach (var t in ts) { objectDestroyer.Destroy(t, true); }
              });
        uiRepo.ButtonIcon(bg).UIIcon("star").UITooltip("Debug.forcewin").UIAction(() => { objectiveWatchdog.Clear(); });
        uiRepo.ButtonIcon(bg).UIIcon("Stats").UITooltip("Debug.currency").UIAction(() => { globalInfo.Money += 100; });
        uiRepo.ButtonIcon(bg).UIIcon("Chat").UITooltip("Debug.reloadTranslations").UIAction(ReloadTranslations);
        uiRepo.ButtonIcon(bg).UIIcon("Chat").UITooltip("Debug.toggleenglish").UIAction(() => {
                  Debug.Log("lastLanguage = " + lastLanguage);
                  // The first press records the current language. From German, the toggle goes to
                  // English and back to German; if the game started in English, lastLanguage is
                  // English and the toggle stays on English.
                  if (lastLanguage == null) { lastLanguage = settings.Language.valueString; }

                  if (settings.Language.valueString == "English") { settings.Language.valueString = lastLanguage; } else { settings.Language.valueString = "English"; }

                  Debug.Log("settings.Language.valueString = " + settings.Language.valueString);
                  ReloadTranslations();
              });
        uiRepo.ButtonIcon(bg).UIIcon("Right").UITooltip("Debug.audiodebug").UIAction(debugSoundPanel.ActivatePanel);
        foreach (var need in needRepo.Needs) {
            // One button per need type. Each lambda captures its own need, because the foreach
            // variable is new on every pass.
            uiRepo.ButtonIcon(bg).UIIcon(need.icon).UIAction(() => { ClearNeed(need); });
        }
    }

    private void ClearNeed([NotNull] NeedType needType) {
        foreach (var a in actors) {
            foreach (var n in a.needCollection.needs.Where(n => n.needtype == needType)) {
                // Sets fulfillment to zero for every actor's needs of this type.
                n.fulfillment = 0;
            }
        }
    }

    private void ReloadTranslations() {
        // Read before Reload so the same language can be applied again afterwards.
        var language = settings.Language.valueString;
        if (language == null) { throw new NullReferenceException(nameof(language)); }

        localizationRepo.Reload();
        keyWordProcessor.Reset();
        settings.Language.Set(language);
        Debug.Log("settings.Language.valueString = " + settings.Language.valueString);
        // Calls OnEnable on every TextLocalizer in the scene so existing texts pick up the
        // reloaded strings.
        foreach (var textLocalizer in FindObjectsOfType<TextLocalizer>().NN()) { textLocalizer.OnEnable(); }

        // Tooltip texts for every object type are rebuilt, because they were derived from the old
        // strings.
        foreach (var o in objectTypeRepo.All) { o.tooltipTexts = objectTypeTextInfo.GetTooltipTexts(o).ToList(); }
    }
}
