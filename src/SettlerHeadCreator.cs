/*
 * Builds the header row of the settler management screen. It instantiates a row prefab under a
 * given parent, then fills in a name header and an icon panel with clickable column icons. Each
 * click passes the screen a key function over ActorCC, so settlers can be sorted by name,
 * happiness, tool, color zone or task group level. CreateLine calls the helpers in a fixed order,
 * which sets the order in which icons are added to the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class SettlerHeadCreator
{
	[Inject][NotNull]
	UIRepo uiRepo;

	[Inject][NotNull]
	ObjectTypeRepo objectTypeRepo;

	[Inject][NotNull][ItemNotNull]
	List<AutomaticWorkshopCC> automaticWorkshopCcs;

	[Inject][NotNull][ItemNotNull]
	List<ManualWorkshopCC> manualWorkshopCcs;

	[Inject][NotNull]
	TaskGroupRepo taskGroupRepo;

	[Inject][NotNull]
	SettlerUIFunctions settlerUIFunctions;

	[Inject][NotNull]
	FactionUtil factionUtil;

	[Inject][NotNull]
	Localization localization;

	/// <summary>
	/// Throws if instantiation fails or the row lacks a transform, a root Image or an IconPanel
	/// child.
	/// </summary>
	public void CreateLine([NotNull] Transform transform, [NotNull] SettlerManagementScreen smc)
	{
		GameObject prefab = Resources.Load<GameObject>("ui/SettlerLine");
		var go = UnityEngine.Object.Instantiate(prefab);
		if (go == null)
			throw new ArgumentNullException("go");
		var goTransform = go.transform;
		if (goTransform == null)
			throw new ArgumentNullException("goTransform");
		// Passing false keeps the prefab's local layout relative to the new parent instead of
		// preserving world position.
		goTransform.SetParent(transform, false);
		Image component = goTransform.GetComponent<Image>();
		if (component == null)
			throw new ArgumentNullException("component");
		component.enabled = false;
		if (prefab != null)
		{
			// The instance's layout group gets 5000 right padding.
			HorizontalLayoutGroup layoutGroup = go.GetComponentInChildren<HorizontalLayoutGroup>();
			if (layoutGroup != null && layoutGroup.padding != null)
				layoutGroup.padding.right = 5000;

			// This changes the loaded prefab asset, not the new instance, so later rows
			// instantiated from it start with 10.
			layoutGroup = prefab.GetComponentInChildren<HorizontalLayoutGroup>();
			if (layoutGroup != null && layoutGroup.padding != null)
				layoutGroup.padding.right = 10;
		}
		this.SetNameHeader(go, smc);
		Transform find  = goTransform.Find("IconPanel");
		if (find == null)
			throw new ArgumentNullException("find");

		GameObject gameObject = find.gameObject;
		AddIconForHappiness(gameObject, smc);
		AddIconsForTool(gameObject, smc);
		AddIconsForColorZones(gameObject, smc);
		AddIconsForTaskGroups(gameObject, smc);
	}

	void SetNameHeader([NotNull] GameObject go, [NotNull] SettlerManagementScreen smc)
	{
		if (go == null)
			throw new NullReferenceException("go");

		var goTransform = go.transform;
		if (goTransform == null)
			throw new ArgumentNullException("goTransform");
		Transform settlerIconTf = goTransform.Find("SettlerIcon");
		GameObject settlerIconGO = settlerIconTf?.gameObject;
		GameObject settlerIcon = settlerIconGO?.UIIcon("People");
		if (settlerIcon == null)
			throw new ArgumentNullException("SettlerIcon");
		settlerIcon.AddComponentNotNull<WelmeraButton>().gameObject.UIAction(delegate ()
		{
			// Sorts by given name; actors without meta get an empty string.
			smc.SetSortFunction((ActorCC a) => a != null && a.gameObject.HasMeta() ? a.gameObject.Meta().givenname : "");
		});
		go.GetComponentInChildrenNotNull<TextMeshProUGUI>().text = localization.Get("UI.ColonistScreen.NameHead");
		GameObject gameObject = go.RealTransform()?.Find("IdleIcon")?.gameObject;
		if (gameObject != null)
			gameObject.UITooltip("UI.IdleColonists", default(Vector3), default(Vector3), default(Vector2));
		GameObject gameObject2 = go.RealTransform()?.Find("Text")?.gameObject;
		if (gameObject2 != null)
		{
			gameObject2.UIAction(delegate
			{
				// Same name sort as the icon, but actors without meta get "?" here.
				smc.SetSortFunction((ActorCC a) =>a != null && a.gameObject.HasMeta() ? a.gameObject.Meta().givenname : "?");
			}).UIText(localization.Get("UI.ColonistScreen.NameHead")).GetComponentNotNull<LayoutElement>().ignoreLayout = true;
			RectTransform component = gameObject2.GetComponentNotNull<RectTransform>();
			// A 300 by 30 box anchored at the parent's left middle.
			component.sizeDelta = new Vector2(300f, 30f);
			component.anchorMax = new Vector2(0f, 0.5f);
			component.anchorMin = new Vector2(0f, 0.5f);
			component.anchoredPosition = Vector2.zero;
		}
	}

	void AddIconForHappiness([NotNull] GameObject IconPanel, [NotNull] SettlerManagementScreen smc)
	{
		(uiRepo.LabelIcon(IconPanel).UIIcon("Happy").UIColorImage(uiRepo.ColorSelected).UIAction(delegate
		{
			// Key is the actor's state score; a null actor gets 100.
			smc.SetSortFunction((ActorCC a) => a == null ? 100f : a.stateCollection.Score);
		} )).gameObject.UITooltip("##happiness", default(Vector3), default(Vector3), default(Vector2));
	}

	void AddIconsForTool([NotNull] GameObject IconPanel, [NotNull] SettlerManagementScreen smc)
	{
		foreach (var taskGroup in taskGroupRepo.TaskGroupsWithTools)
		{
			// Uses the tool type with the lowest BaseEffect for this task group as the icon,
			// falling back to the "Build" icon when no tool matches.
			ObjectType objectType = (objectTypeRepo.ToolTypes.Where(t => t.toolInfo != null && t.toolInfo.TaskType == taskGroup.name))
				.OrderBy<ObjectType, int>((t) => t.toolInfo.BaseEffect)
				.FirstOrDefault();
			(uiRepo.LabelIcon(IconPanel).UIIcon(objectType?.GetIcon() ?? IconTextureBuffer.Get("Build")).UIColorImage(uiRepo.ColorSelected).UIAction(delegate
			{
				// Tool level is negated, so a higher level gives a smaller key: level 3 gives -3,
				// below level 1's -1. Null actors and actors not wanting the tool get 100.
				smc.SetSortFunction((ActorCC a) => (a == null) ? 100 : ((a.workSystem.preference.WantsToHaveTool(taskGroup.name)) ? (-a.workSystem.skillEvaluator.GetToolLevel(taskGroup.name)) : 100));
			} )).gameObject.UITooltip("UI.ToolAssignment", default(Vector3), default(Vector3), default(Vector2));
		}
	}

	void AddIconsForColorZones([NotNull] GameObject IconPanel, [NotNull] SettlerManagementScreen smc)
	{
		// One icon per zone index 0 to 4; _i is a per-iteration copy, so each closure keeps its
		// own index.
		for (int i = 0; i < 5; i++)
		{
			int _i = i;
			// Each zone's icon is the last template of the matching bonfire prefab variation.
			VoxTemplate[] array = objectTypeRepo.Get("bonfire").modelInfo.Prefabs[_i];
			if (array == null)
				throw new NullReferenceException("variation");

			uiRepo.LabelIcon(IconPanel).UIIcon(array.Last<VoxTemplate>()?.icon).UIColorImage(Color.white).UIAction(delegate
			{
				// Key 0 if the actor is allowed in this zone, or is null; 1 if it has no color
				// restriction; 2 if restricted to other zones only. Colors {1,3} on zone 0 give 2.
				smc.SetSortFunction((ActorCC a) => a == null
					? 0
					: !a.colorRestriction.colors.Contains(_i) ? a.colorRestriction.colors.Any<int>() ? 2 : 1 : 0);
			} ).gameObject.UITooltip("UI.ZoneAssignment", default(Vector3), default(Vector3), default(Vector2)).UIRawImageColoring(false);
		}
	}

	void AddIconsForTaskGroups([NotNull] GameObject IconPanel, [NotNull] SettlerManagementScreen smc)
	{
		// Only non-null, selectable groups, in priority order.
		foreach (var tg in taskGroupRepo.TaskGroupsByPriority.Where(t => t != null && t.Selectable))
		{
			uiRepo.LabelIcon(IconPanel).UIIcon(tg.Icon).UIAction(delegate
			{
				// Capable actors get their negated base level, so higher levels give smaller keys.
				// Others get 100, and the key is null if Real() returns null.
				smc.SetSortFunction((ActorCC a) => settlerUIFunctions.ActorCanPerformTaskGroup(a, tg) ? -a.Real()?.workSystem.levels.GetTaskGroupLevelBaseUnprocessed(tg) : 100f);
			} ).UIColorImage(uiRepo.ColorSelected).gameObject.UITooltip(() => new ToolTipInfo(tg.LocalizedName, new[] { tg.LocalizedDesc }), default(Vector3), default(Vector3), default(Vector2));
		}
	}
}
