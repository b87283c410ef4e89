/*
 * Fills PanelModifiers with one button per modifier group, then one button per visible non-group
 * modifier. Every button reads the shared SkirmishSettings and re-evaluates its text or highlight
 * on SkirmishSettingsChanged. A group button cycles its group through ToggleGroup and is labelled
 * with the member that is selected, or else the group default. A single-modifier button calls
 * Toggle and is highlighted while its modifier is in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using JetBrains.Annotations;

using Zenject;

public class SkirmishSettingsScreenModifiers : MonoBehaviour {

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
	private MapModifierRepo mapModifierRepo;

	[NotNull]
	public GameObject PanelModifiers;

	private const int CellWidth = 310;

	[NotNull]
	private IEnumerable<MapModifierInfo> ModifiersToDisplay =>
		mapModifierRepo.NonGroupModifiers.Where(e => e?.CI<ModifierInfo>()?.Visible ?? false);

	public void Start()
	{
		if (PanelModifiers == null) {
			throw new NullReferenceException("PanelModifiers");
		}

		// Group buttons are added before the single-modifier buttons.
		foreach (var m in mapModifierRepo.GetModifierGroups) {
			AddButtonForMapModifierGroup(m);
		}
		foreach (var m in ModifiersToDisplay) {
			AddButtonForMapModifier(m);
		}
	}

	// ReSharper disable once ParameterTypeCanBeEnumerable.Local
	private void AddButtonForMapModifier([NotNull] MapModifierInfo mi)
	{
		var modinfo = mi.CINN<ModifierInfo>();
		Texture icon = null;
		if (modinfo.Icon != null) {
			icon = IconTextureBuffer.Get(modinfo.Icon);
		}

		// The label is rich text: the bold name from the key "Modifier.<name>.Name", a line break,
		// then the localized description.
		var text = "<b>" + localization.Get("Modifier." + modinfo.name + ".Name") + "</b><br>"
				 + localization.Get(modinfo.Description)
			;

		// The highlight lambda is re-run on each change signal, so the button follows toggles made
		// from anywhere.
		uiRepo.ButtonLabelIcon(PanelModifiers).UIIcon(icon).UIText(text).UITextWidth(CellWidth).UITextEnableWrapping().UIHighlighted(
			 () => skirmishSettings.modifiers.Contains(mi), typeof(Signal.SkirmishSettingsChanged)).UIAction(() => {
				 skirmishSettings.Toggle(mi);
			 });
	}

	private void AddButtonForMapModifierGroup([NotNull] IGrouping<string, MapModifierInfo> mi)
	{
		// The text is passed as a lambda tied to the signal, so the label follows the selected
		// member; the highlight is constant, so group buttons always appear highlighted.
		uiRepo.ButtonLabelIcon(PanelModifiers).UIIcon("Refine").UIText(() => ModifierGroupName(mi), typeof(Signal.SkirmishSettingsChanged)).UITextWidth(CellWidth).UITextEnableWrapping().UIHighlighted(
			() => true, typeof(Signal.SkirmishSettingsChanged)).UIAction(() => {
				skirmishSettings.ToggleGroup(mi);
			});
	}

	private string ModifierGroupName([NotNull] IGrouping<string, MapModifierInfo> modinfo)
	{
		var selectedModifier = SelectedModifierFromGroup(modinfo);
		if (selectedModifier == null) {
			// A group with no selected member and no default member is shown as "?".
			return "?";
		}
		return "<b>" + localization.Get("Modifier." + selectedModifier.name + ".Name") + "</b><br>" +
									 localization.Get(selectedModifier.Description);
	}

	[CanBeNull]
	private ModifierInfo SelectedModifierFromGroup([NotNull] IGrouping<string, MapModifierInfo> mi)
	{
		// Among the selected members, the one with the lowest GroupIndex wins; the group default
		// is used only when none is selected.
		var selectedMapModifier = mi.Where(e => e != null)
									.OrderBy(e => e.CINN<ModifierInfo>().GroupIndex)
									.FirstOrDefault(e => skirmishSettings.modifiers.Contains(e));
		var defaultMapModifier = mi.Where(e => e != null).FirstOrDefault(e => e.CINN<ModifierInfo>().GroupDefault);
		if (selectedMapModifier == null) {
			selectedMapModifier = defaultMapModifier;
		}
		return selectedMapModifier?.CI<ModifierInfo>();
	}
}
