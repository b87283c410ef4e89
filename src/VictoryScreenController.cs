/*
 * Modal victory panel that collects icon-and-message rows from VictoryEvent signals and offers
 * buttons chosen by the game type. Initialize subscribes AddVictory and Dispose removes it. Each
 * leave button sets a one-shot guard, marks the world controller as leaving and registers a
 * coroutine with the dispatcher. That coroutine fades the screen, fires ClearWorldRequest, buffers
 * shared bindings and loads the next scene, attaching the bindings to the new container in the
 * load callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class VictoryScreenController : ModalPanel, IInitializable, IDisposable
{
	/// <summary>
	/// Filled by AddVictory, capped at 35 entries; each entry also gets a row in victoryPanel.
	/// </summary>
	[NotNull]
	public List<(string icon, string message)> victories = new List<(string icon, string message)>();

	[Inject] [NotNull] private SkirmishSettings skirmishSettings;
	[Inject] [NotNull] private GlobalInfo globalInfo;
	[Inject] [NotNull] private ScenarioRepo scenarioRepo;
	[Inject] [NotNull] private ZenjectSceneLoader sceneLoader;
	[Inject] [NotNull] private TagRepo tagRepo;
	[Inject] [NotNull] [ItemNotNull] private List<ActorCC> actorCollection;
	[Inject] [NotNull] private VictoryPanelWatchdog victoryPanelWatchdog;
	[InjectOptional] private WorldController worldController;
	
	public CanvasGroup fadeOutScreen;
	public GameObject victoryPanel;
	public GameObject buttonPanel;

	/// <summary>
	/// Set by the first leave action and never reset, so later button clicks are ignored once a
	/// scene change has begun.
	/// </summary>
	private bool leaving;

	public override string ButtonID => null;

	public override void UpdateUI()
	{
		if (buttonPanel == null) throw new NullReferenceException(nameof(buttonPanel));
		// Buttons are rebuilt from scratch on each call, so repeated UpdateUI calls do not stack
		// duplicates.
		buttonPanel.ClearChildren();

		Debug.Log($"{nameof(globalInfo.gameType)} = {globalInfo.gameType}");
		// A tutorial gets the next-tutorial button only when a tutorial numbered tutorialNum + 1
		// exists; with tutorialNum 2, one with Number 3 must exist. A campaign outside the demo
		// gets the world-map button, and every other case, including the last tutorial, gets
		// return-to-main.
		if (globalInfo.gameType == GlobalInfo.GameType.Tutorial && scenarioRepo.GetTutorials().Any(t => t != null && t.Number == globalInfo.tutorialNum + 1))
		{
			uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("List").UIAction(LeaveToMainMenu).UITooltip("UI.ReturnToMain").UIText(localization.Get("UI.ReturnToMain")).UIActive(true);
			if (buttonPanel == null) throw new NullReferenceException(nameof(buttonPanel));
			uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("Right").UIAction(LeaveToNextTutorial).UITooltip("UI.NextTutorial").UIText(localization.Get("UI.NextTutorial")).UIActive(true);
		}
		else if (globalInfo.gameType == GlobalInfo.GameType.Campaign && !DemoState.DEMO)
		{
			uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("World").UIAction(LeaveToWorldMap).UITooltip("UI.LeaveMap").UIText(localization.Get("UI.LeaveMap")).UIActive(true);
		}
		else
		{
			uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("List").UIAction(LeaveToMainMenu).UITooltip("UI.ReturnToMain").UIText(localization.Get("UI.ReturnToMain")).UIActive(true);
		}
		// The resume button is added in every branch and only closes the panel.
		uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("Close").UIAction(() =>
		{
			if (victoryPanelWatchdog == null) throw new NullReferenceException(nameof(victoryPanelWatchdog));
			Deactivate();
		}).UIText(localization.Get("UI.ResumePlaying")).UIActive(true);
	}

	public void AddVictory([NotNull] Signal.VictoryEvent victoryEvent)
	{
		// Events without an icon or message are dropped, as is every event once 35 are stored.
		if (victoryEvent.icon != null && victoryEvent.message != null && victories.Count < 35) {
			victories.Add((victoryEvent.icon, victoryEvent.message));
			if (victoryPanel == null) throw new NullReferenceException(nameof(victoryPanel));
			uiRepo.ButtonLabelIcon(victoryPanel)
				.UITextWidth(270, false)
				.UIIcon(victoryEvent.icon)
				.UIOverrideHeight(50)
				.UITextEnableWrapping()
				.UIText(victoryEvent.message);
		}
	}
 
	private void LeaveToWorldMap()
	{
		// The guard keeps a double click from registering a second leave routine.
		if (leaving) return;
		leaving = true;
		if (worldController != null) worldController.IsLeaving = true;
		WelmeraThreadDispatcher.Register(LeaveToWorldMapRoutine());
	}
	
	private void LeaveToNextTutorial()
	{
		if (leaving) return;
		leaving = true;
		if (worldController != null) worldController.IsLeaving = true;
		WelmeraThreadDispatcher.Register(LeaveToNextTutorialRoutine());
	}
	
	private void LeaveToMainMenu()
	{
		if (leaving) return;
		leaving = true;
		if (worldController != null) worldController.IsLeaving = true;
		WelmeraThreadDispatcher.Register(LeaveToMainMenuRoutine());
	}

	[NotNull]
	private IEnumerator FadeOut()
	{
		if (fadeOutScreen != null)
		{
			fadeOutScreen.gameObject.SetActive(true);
			// Alpha rises by 0.05 per frame, so the fade takes about 20 frames. Alpha is then
			// forced to exactly 1 because the float steps can stop short of it.
			for (float i = 0.0f; i < 1.0f; i += 0.05f)
			{
				if (fadeOutScreen != null) fadeOutScreen.alpha = i;
				yield return null;
			}

			if (fadeOutScreen != null) fadeOutScreen.alpha = 1.0f;
			yield return null;
		}
	}

	private IEnumerator LeaveToMainMenuRoutine()
	{
		var taskExecute = FadeOut();
		
		// FadeOut is stepped by hand, one of its steps per frame of this routine, and the routine
		// continues only after the fade ends.
		while (taskExecute.MoveNext()) {
			yield return null;
		}
		
		// The world is cleared only after the screen is fully faded.
		signalBus.Fire<Signal.ClearWorldRequest>();

		if (sceneLoader == null) throw new NullReferenceException(nameof(sceneLoader));
		// Bindings are buffered before the load so that AttachSharedBindings can hand them to the
		// new scene's container.
		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.MainMenu, LoadSceneMode.Single, CodeReflectionBinder.AttachSharedBindings);
	}
	
	private IEnumerator LeaveToNextTutorialRoutine()
	{
		var taskExecute = FadeOut();
		
		while (taskExecute.MoveNext()) {
			yield return null;
		}
		
		signalBus.Fire<Signal.ClearWorldRequest>();
			
		var nextTutorial = scenarioRepo.GetTutorials().FirstOrDefault(t => t != null && t.Number == globalInfo.tutorialNum + 1);
		if (nextTutorial == null) throw new NullReferenceException(nameof(nextTutorial));
		skirmishSettings.ApplyScenario(nextTutorial);
		if (sceneLoader == null) throw new NullReferenceException(nameof(sceneLoader));
		// globalInfo is rebuilt from the scenario settings first, and gameType and tutorialNum are
		// set afterwards, so these two values hold whatever Apply does.
		globalInfo.Apply(skirmishSettings);
		globalInfo.gameType = GlobalInfo.GameType.Tutorial;
		globalInfo.tutorialNum++;
		
		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.MainScene, LoadSceneMode.Single, container =>
		{
			CodeReflectionBinder.AttachSharedBindings(container);
		});
	}
	
	private IEnumerator LeaveToWorldMapRoutine()
	{
		try
		{
			// Cargo is loaded from the current actors before the world is cleared. A failure here
			// is logged and the trip to the world map continues.
			globalInfo.LoadCargo(actorCollection, tagRepo);
		}
		catch (Exception e)
		{
			Debug.LogException(new Exception($"Error loading cargo: {e}"));
		}
		
		var taskExecute = FadeOut();
		
		while (taskExecute.MoveNext()) {
			yield return null;
		}
		
		try
		{
			// On this route, a failure clearing the world is logged instead of stopping the scene
			// load.
			signalBus.Fire<Signal.ClearWorldRequest>();
		}
		catch (Exception e)
		{
			Debug.LogException(new Exception($"Error clearWorld: {e}"));
		}
		
		if (sceneLoader == null) throw new NullReferenceException(nameof(sceneLoader));
		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.WorldMap, LoadSceneMode.Single, CodeReflectionBinder.AttachSharedBindings);
	}

	public void Initialize()
	{
		// Fails early when victoryPanel is unassigned, because AddVictory writes a row into it for
		// every stored event.
		if (victoryPanel == null) throw new NullReferenceException(nameof(victoryPanel));
		signalBus.Subscribe<Signal.VictoryEvent>(AddVictory);
	}

	public void Dispose() {
		// Zenject's TryUnsubscribe does not throw when AddVictory was never subscribed.
		signalBus.TryUnsubscribe<Signal.VictoryEvent>(AddVictory);
	}
}
