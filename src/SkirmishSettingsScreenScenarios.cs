/*
 * Lists the non-tutorial scenarios, ordered by Number, as buttons in PanelPresets. Clicking a
 * button applies its scenario to SkirmishSettings, and the button stays highlighted while that
 * exact scenario is the current one. While the buttons are built, any scenario with Number 1 is
 * applied, which gives a default selection.
 */
using System;
using System.Linq;

using UnityEngine;

using JetBrains.Annotations;
using Zenject;

public class SkirmishSettingsScreenScenarios : MonoBehaviour
{
	[Inject]
	[NotNull]
	private UIRepo uiRepo;
	[Inject]
	[NotNull]
	private Localization localization;
	[Inject]
	[NotNull]
	private SkirmishSettings skirmishSettings;
	[Inject]
	[NotNull]
	private ScenarioRepo scenarioRepo;

	[NotNull]
	public GameObject PanelPresets;

	private const int CellWidth = 310;

	private void Start()
	{
		if (PanelPresets == null) {
			throw new NullReferenceException("PanelPresets");
		}
		foreach (var s in ScenarioInfoCollections) {
			AddButtonForScenario(s);
		}
	}

	[NotNull]
	private IOrderedEnumerable<ScenarioInfoCollection> ScenarioInfoCollections =>
		scenarioRepo.Scenarios.Values.Where(e => e?.CI<ScenarioInfo>()?.Tutorial == false).OrderBy(s => s.CI<ScenarioInfo>()?.Number);

	// ReSharper disable once ParameterTypeCanBeEnumerable.Local
	private void AddButtonForScenario([NotNull] ScenarioInfoCollection sic)
	{
		var scenarioInfo = sic.CI<ScenarioInfo>();
		if (scenarioInfo == null) {
			throw new ArgumentNullException("si");
		}

		Texture icon = null;
		if (scenarioInfo.Icon != null) {
			icon = IconTextureBuffer.Get(scenarioInfo.Icon);
		}

		// For example, scenario 3 shows as a bold "3. <localized name>", followed on the next line
		// by its description.
		var text = $"<b>{scenarioInfo.Number}. {( localization.Get("Scenario." + scenarioInfo.name + ".Name"))}</b><br>" +
				   $"{(localization.Get(scenarioInfo.Description))}";

		// This is a reference comparison, and Toggle sets scenarioInfo to null, so hand-editing a
		// modifier clears every preset highlight.
		uiRepo.ButtonLabelIcon(PanelPresets).UIIcon(icon).UIText(text).UITextWidth(CellWidth).UIHighlighted(() => skirmishSettings.scenarioInfo == scenarioInfo,
			typeof(Signal.SkirmishSettingsChanged)).UIAction(() => {
			skirmishSettings.ApplyScenario(scenarioInfo);
		});

		// If more than one scenario has Number 1, each is applied in build order and the last one
		// stays.
		if (scenarioInfo.Number == 1) {
			// in case first scenario is selected by default
			Debug.Log("si = "+scenarioInfo);
			skirmishSettings.ApplyScenario(scenarioInfo);
		}
	}
}
