/*
 * Holds the skirmish setup: a list of map modifiers, a map seed and the scenario currently chosen.
 * Init fills a default list once injection is done. Toggle and ToggleGroup edit the list,
 * ApplyScenario replaces it, and RandomizeSeed changes the seed; each of these four then fires
 * SkirmishSettingsChanged so bound UI can refresh. StartGame first tidies the list through Cleanup
 * and then hands this object to the main menu controller, if one was injected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using JetBrains.Annotations;
using UnityEngine;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class SkirmishSettings
{
	[Inject]
	[NotNull]
	private MapModifierRepo mapModifierRepo;
	[Inject]
	[NotNull]
	private InputUtil inputUtil;
	[InjectOptional]
	private MainMenuController mainMenuController;
	[Inject]
	[NotNull]
	private SignalBus signalBus;

	[NotNull]
	public List<MapModifierInfo> modifiers = new List<MapModifierInfo>();
	public int									MapSeed;
	public ScenarioInfo							scenarioInfo;

	/// <summary>
	/// As an [Inject] method this runs after the fields are injected, so mapModifierRepo is already
	/// set when the default modifiers are looked up.
	/// </summary>
	[Inject]
	private void Init()
	{
		modifiers.Add(mapModifierRepo.Get("TerrainGrassland"));
		modifiers.Add(mapModifierRepo.Get("MapSizeSmall"));
		modifiers.Add(mapModifierRepo.Get("SpawnSettlers"));
		modifiers.Add(mapModifierRepo.Get("RecruitColonists"));
		modifiers.Add(mapModifierRepo.Get("ResourcesNormal"));
		modifiers.Add(mapModifierRepo.Get("SpawnEnemyCampsNone"));
	}

	public void Toggle([NotNull] MapModifierInfo mi)
	{
		var modinfo = mi.CI<ModifierInfo>();
		if (modinfo == null) {
			throw new ArgumentNullException("modinfo");
		}
		// Any manual edit drops the chosen scenario, so its preset button stops being highlighted.
		scenarioInfo = null;
		// if in group
		if (!string.IsNullOrEmpty(modinfo.Group)) {
			var m = modifiers.Contains(mi);
			if (m)
			{
				// A selected group member is removed only if its group is optional or
				// inputUtil.control() returns true; otherwise a mandatory group keeps its
				// selection.
				if (inputUtil.control() || !modinfo.GroupIsMandatory)
					modifiers.Remove(mi);
			} else {
				// Picking a new member first removes every entry that has the same Group, so this
				// path leaves at most one member of a group selected.
				modifiers.RemoveAll(m1 => m1?.CI<ModifierInfo>()?.Group == modinfo.Group);
				modifiers.Add(mi);
			}
		} else {
			modifiers.Toggle(mi);
		}
		signalBus.Fire<Signal.SkirmishSettingsChanged>();
	}

	public void ToggleGroup([NotNull] IGrouping<string, MapModifierInfo> _mi)
	{
		int selected = -1;
		// Members are cycled in GroupIndex order, not in the order the grouping supplies them.
		var group = _mi.OrderBy(e => e?.CINN<ModifierInfo>().GroupIndex);
		foreach (var g in group)
		{
			if (g != null && modifiers.Contains(g))
			{
				// If several members were selected, the last one found sets the index, and all of
				// them are removed.
				selected = group.IndexOf(g);
				modifiers.Remove(g);
			}
		}
		int count = group.Count();
		// With nothing selected, selected stays -1 and member 0 is chosen; with 3 members and
		// member 2 selected, (2+1)%3 = 0 wraps back to the first.
		int next_selected = (selected + 1) % count;
		modifiers.Add(group.ElementAt(next_selected));
		signalBus.Fire<Signal.SkirmishSettingsChanged>();
	}

	public void StartGame()
	{
		// Cleanup runs even when no controller was injected and the method returns early.
		Cleanup();
		if (mainMenuController == null)
			return;
		
		mainMenuController.StartActualMap(this, GlobalInfo.GameType.SingleMap, "SkirmishMap");
	}

	private void Cleanup()
	{
		// if user removed all terrain types, add it back
		if (modifiers.None(m => (m?.CINN<ModifierInfo>().Description ?? "?").StartsWith("Modifier.Terrain"))) {
			Debug.LogWarning("No terrain specified, adding grassland.");
			modifiers.Add(mapModifierRepo.Get("TerrainGrassland"));
		}
		// Null entries are dropped and the rest are sorted by GroupIndex; this assigns a new list
		// rather than editing the old one in place.
		modifiers = modifiers.Where(e => e != null).OrderBy(m => m.CI<ModifierInfo>()?.GroupIndex).ToList();
	}

	public void ApplyScenario([NotNull] ScenarioInfo si)
	{
		// The scenario's modifier names fully replace the current list, then its seed is copied.
		modifiers.Clear();
		foreach (var m in si.Modifiers) {
			modifiers.Add(mapModifierRepo.Get(m));
		}
		MapSeed = si.MapSeed;
		scenarioInfo = si;
		signalBus.Fire<Signal.SkirmishSettingsChanged>();
	}

	public void RandomizeSeed()
	{
		// A fresh System.Random is created on each call; Next returns a non-negative int below
		// int.MaxValue.
		MapSeed = new System.Random().Next();
		signalBus.Fire<Signal.SkirmishSettingsChanged>();
	}
}
