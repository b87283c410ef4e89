/*
 * Modal panel that lists every tutorial as a big button. UpdateUI rebuilds the container each time
 * it runs. A completed tutorial gets the "Check" icon; others get "Right". Clicking a button calls
 * StartTutorial. That marks tutorials as played, applies the scenario to the shared skirmish
 * settings, and starts the map as a Tutorial game.
 */
using System;
using Pathfinding;
using UnityEngine;
using Zenject;
using UnityEngine.Events;
using JetBrains.Annotations;

public class TutorialSelectionScreen : ModalPanel {
    [Inject]
    [NotNull]
    ScenarioRepo scenarioRepo;

    [Inject]
    [NotNull]
    CompletedTutorials completedTutorials;

    [Inject]
    [NotNull]
    SkirmishSettings skirmishSettings;

    [Inject]
    [NotNull]
    MainMenuController mainMenuController = default;

    [Inject]
    [NotNull]
    AlreadyPlayedTutorialInfo alreadyPlayedTutorial = default;

    public GameObject container = default;

    override public string ButtonID => null;

    public override void UpdateUI() {
        if (container != null) {
            // Old buttons are cleared first, so calling UpdateUI again does not duplicate them.
            container.ClearChildren();
            foreach (var tutorial in scenarioRepo.GetTutorials()) {
                // The foreach variable is fresh on each iteration, so each button's lambda starts
                // its own tutorial. The tooltip uses the localization key Description plus
                // ".Desc".
                uiRepo.BigButton(container.NN("?"), completedTutorials.Completed(tutorial) ? "Check" : "Right", $"{tutorial.Number}. {localization.Get(tutorial.Description)}", localization.Get($"{tutorial.Description}.Desc")).UIAction(() => StartTutorial(tutorial));
            }
        }
    }

    void StartTutorial([NotNull] ScenarioInfo tutorial) {
        if (tutorial == null) {
            throw new ArgumentNullException(nameof(tutorial));
        }

        alreadyPlayedTutorial.SetAlreadyPlayedTutorial();
        // The settings must be applied before StartActualMap, which receives that same settings
        // object.
        skirmishSettings.ApplyScenario(tutorial);
        mainMenuController.StartActualMap(skirmishSettings, GlobalInfo.GameType.Tutorial, "Tutorial", tutorial.Number);
    }
}
