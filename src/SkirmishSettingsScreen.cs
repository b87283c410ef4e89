/*
 * Modal panel that builds the seed controls and the Start, Cancel and Randomize buttons, and
 * forwards them to the shared SkirmishSettings. After building, it fires SkirmishSettingsChanged
 * once so that bound labels show the current state. Randomize swaps in a random scenario that has
 * one random terrain and a normal map size.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using JetBrains.Annotations;

using Zenject;

public class SkirmishSettingsScreen : ModalPanel
{
	[Inject]
	[NotNull]
	private ScenarioCreator scenarioCreator;
	[Inject]
	[NotNull]
	private SkirmishSettings skirmishSettings;
	[Inject]
	[NotNull]
	private MapModifierRepo mapModifierRepo;
	
	[NotNull]
	public GameObject PanelControls;
	[NotNull]
	public GameObject PanelSeed;

	public override string ButtonID => null;

	public void Start()
	{
		// Both serialized panels are checked before any button is built into them.
		if (PanelControls == null) {
			throw new NullReferenceException("PanelControls");
		}
		if (PanelSeed == null) {
			throw new NullReferenceException("PanelSeed");
		}
		AddSeedButtons();
		AddControlButtons();
		// Without this initial signal, bound texts such as the seed field would wait for the first
		// change to show a value.
		signalBus.Fire<Signal.SkirmishSettingsChanged>();
	}
	
	private void AddControlButtons()
	{
		uiRepo.ButtonLabelIcon(PanelControls).UIIcon("Check").UIText(localization.Get("UI.Start")).UIAction(
			new UnityAction(StartMap));
		uiRepo.ButtonLabelIcon(PanelControls).UIIcon(IconTextureBuffer.Get("Close")).UIText(localization.Get("UI.Cancel")).UIAction(
			new UnityAction(DeactivateAll));
		uiRepo.ButtonLabelIcon(PanelControls).UIIcon(IconTextureBuffer.Get("Logistics")).UIText(localization.Get("UI.Randomize")).UIAction(
			new UnityAction(Randomize));
	}

	private void AddSeedButtons()
	{
		uiRepo.Label(PanelSeed).UIText("Seed:");
		// The field text is rebound to MapSeed and is refreshed on each change signal, so typed
		// text is shown again as its number; for example "ab" gives 97*31+98 = 3105.
		uiRepo.InputField(PanelSeed, "Seed").UIInputFieldOnEndEdit(t => {
				// Typed text becomes the seed through a hash that is the same in every run, so
				// non-numeric text is accepted. A null text gives seed 0.
				skirmishSettings.MapSeed = t?.Aggregate(0, (h, c) => unchecked(h * 31 + c)) ?? 0;
				Debug.Log($"skirmishSettings.MapSeed = {skirmishSettings.MapSeed}");
				signalBus.Fire<Signal.SkirmishSettingsChanged>();
			}).UIText(() => skirmishSettings.MapSeed.ToString(), typeof(Signal.SkirmishSettingsChanged));
		uiRepo.ButtonLabelIcon(PanelSeed).UIIcon("Compass").UIText(localization.Get("UI.Randomize"))
				 .UIAction(skirmishSettings.RandomizeSeed);
	}

	private void StartMap()
	{
		if (this == null) {
			throw new NullReferenceException("this");
		}
		if (gameObject == null) {
			throw new NullReferenceException("gameObject");
		}
		// The panel is hidden before the game is started.
		gameObject.SetActive(false);
		skirmishSettings.StartGame();
	}

	private void Randomize()
	{
		// Terrain modifiers are found by the same Description prefix that Cleanup uses.
		var allTerrain = mapModifierRepo.Modifiers.Values.Where(e => (e?.CINN<ModifierInfo>().Description ?? "?").StartsWith("Modifier.Terrain")).ToList();
		var scenario = scenarioCreator.CreateRandom(
			new [] { allTerrain.Random().name },
			"MapSizeNormal");
		// Applying the scenario replaces both the modifiers and the seed, and it fires the change
		// signal.
		skirmishSettings.ApplyScenario(scenario);
	}
}
