/*
 * Checks win state through CheckCanLeave, which is registered with the interval manager at
 * injection. Once the world is finished and the map counts as won, it sets globalInfo.won. It then
 * fires MapWon and opens the victory screen, unless the win was already known before loading
 * finished. After that it adds a leave-map panel and posts a mission-complete message. The active
 * flag limits this to one run, and leavepanelactivated keeps the panel from being built twice.
 * SpawnMessage also marks a tutorial scenario as completed.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 1, false)]
public class VictoryPanelWatchdog {
	[Inject][NotNull] VictoryScreenController victoryScreenController;
	[Inject][NotNull] ObjectiveWatchdog objectiveWatchdog;
	[Inject][NotNull] WorldController worldController;
	[Inject][NotNull] UIRepo uiRepo;
	[Inject][NotNull] GlobalInfo globalInfo;
	[Inject][NotNull] Localization localization;
	[Inject][NotNull] MapInfo mapInfo;
	[Inject][NotNull] CompletedTutorials completedTutorials;
	[Inject][NotNull] SignalBus signalBus;

	bool active;
	bool leavepanelactivated;
	bool alreadywon;

	[Inject]
	void Init([NotNull] EveryFifthSecondManager interval) {
		interval.Register(CheckCanLeave, new GameObject("Dummy"), "CheckCanLeave");
	}

	void CheckCanLeave() {
		var iswon = objectiveWatchdog.IsWon();
		// A win reached before the world finished loading, from the saved won flag or on a map
		// without objectives, counts as already won, so the signal and victory screen are not
		// repeated after a load. A new map's objectives are made after its tiles, and until then
		// IsWon() has no groups to check.
		if (!worldController.IsFinished) {
			// Because && binds tighter than ||, this is true when the saved flag is set, or when
			// objectives report a win on a map with no ObjectiveGroupInfo.
			if (iswon && mapInfo.CI<ObjectiveGroupInfo>() == null || globalInfo.won) {
				alreadywon = true;
			}				
		}
		if (worldController.IsFinished) {
			if (iswon || globalInfo.won) {
				if (!active) {
					active = true;
					globalInfo.won = true;
					if (!alreadywon) {
						signalBus.Fire<Signal.MapWon>();
						ActivateScreen();
					}
					// The panel and message still appear when the win was already known, so a
					// loaded won map keeps its leave button.
					ActivatePanel();
					SpawnMessage();
				}
			}
		}
	}

	void SpawnMessage() {
		Debug.Log("Map won!");
		signalBus.Fire(new Signal.EventHappened(text:localization.Get("Message.MissionComplete"),icon:"star",
			jingle:MessageInfo.EJingle.Won));
		var scenarioInfo = mapInfo.CI<ScenarioInfo>();
		if (scenarioInfo!=null && scenarioInfo.Tutorial) {
			completedTutorials.MarkAsCompleted(scenarioInfo);	
		}
	}

	void ActivateScreen() {
		if (victoryScreenController==null) {
			throw new NullReferenceException("victoryScreenController");
		}
		victoryScreenController.ActivatePanel();
	}

	void ActivatePanel() {
		if (leavepanelactivated) {
			return;
		}
		leavepanelactivated = true;

		var wlt = UnityEngine.Object.FindObjectOfType<WinLossTracker>().NN("WinLossTracker");
		if (wlt==null) {
			throw new NullReferenceException("wlt");
		}
		// The panel is a copy of the tracker's objective-group prefab placed under the tracker. It
		// is relabelled and given a leave button that reopens the victory screen, and its Help and
		// IntroText children are removed.
		var waveGroup = UnityEngine.Object.Instantiate(wlt.prefabObjectiveGroup, wlt.transform).NN("waveGroup");

		waveGroup.GetComponentInChildrenNotNull<TextMeshProUGUI>().text = localization.Get("UI.MapComplete");
		var waveGroupTF = waveGroup.transform.NN("?");
		uiRepo.ButtonLabelIcon(waveGroup).UIIcon("World").UIText(localization.Get("UI.LeaveMap")).UIAction((UnityAction)(() => {
			if (victoryScreenController==null) {
				throw new NullReferenceException("victoryScreenController");
			}
			victoryScreenController.ActivatePanel();
		}));

		UnityEngine.Object.Destroy(waveGroupTF.Find("Help").NN("?").gameObject);
		UnityEngine.Object.Destroy(waveGroupTF.Find("IntroText").NN("?").gameObject);
		
		FitterRemover.Setup(waveGroup.NN("?"));
		FitterRemover.Setup(wlt.gameObject);
	}
}
