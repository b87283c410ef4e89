/*
 * Shows and edits which item types the selected filter owner accepts, as a searchable grid of type
 * buttons with toolbar buttons for propagating, show-all, forbid, logistics request, accept-all
 * and refuse-all. Initialize stores the owner, and UpdateAcceptedTypes rebuilds the grid from
 * TypesToDisplay, which ranks types by Usefulness. Buttons are cached in buffer per type and
 * hidden or reshown, never destroyed. AddAcceptedTypes (run from UpdateUI) must create the grid
 * before UpdateAcceptedTypes is called, or it throws. Every change to a filter fires
 * AcceptedGoodsChanged so bound highlights re-evaluate.
 */
using Zenject;
using System;
using UnityEngine;
using System.Linq;
using JetBrains.Annotations;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class TypeFilterIPC : AbstractIPC
{
	// The filterowner is the object which is currently used in the AcceptedTypes window.
	public ITypeFilterOwner selectedFilterOwner;
	[NotNull][ Inject] ObjectTypeRepo objectTypeRepo;
	[NotNull][ Inject] KeyLockManager lockManager;
	[NotNull] [Inject] GoodContainerUtil goodContainerUtil;
	[NotNull] [Inject] TagRepo tagRepo;
	[NotNull] [Inject] LogisticsSystem logisticsSystem;
	[NotNull] [Inject] ItemInfoTool itemInfoTool;
	GameObject iconGridContainer;
	[NotNull] string typeNamefilter = "";
	bool ShowAll = false;
	/// <summary>
	/// One button per type ever shown; each button's highlight and text closures capture their type
	/// and query the current owner, so they stay valid when the selection changes.
	/// </summary>
	[NotNull] Dictionary<ObjectType, GameObject> buffer = new Dictionary<ObjectType, GameObject> ();
	GameObject typeContainer;

	public override void Initialize ([CanBeNull] object o)
	{
		// Anything that is not an ITypeFilterOwner leaves the owner null, so every button reads as
		// unaccepted and the filter actions do nothing.
		selectedFilterOwner = o as ITypeFilterOwner;
		// Fired before the grid rebuild so cached buttons re-evaluate their highlight against the
		// new owner.
		signalBus.Fire(new Signal.AcceptedGoodsChanged ());
		typeNamefilter = "";
		UpdateAcceptedTypes ();
	}

	bool IsAccepted ([NotNull] ObjectType type)
	{
		return selectedFilterOwner?.GetTypeFilter().AcceptsType(type) ?? false;
	}

	bool IsActive ([NotNull] ObjectType type)
	{
		return selectedFilterOwner != null && selectedFilterOwner.GetTypeFilter().AcceptsType(type);
	}

	bool IsInStockpile ([NotNull] ObjectType type)
	{
		if (selectedFilterOwner is StockpileZoneCC szCC) {
			return szCC.GetStoredAmount(type) > 0;
		}
		return false;
	}
	
	/// <summary>
	/// True when the owner has any possible supply: deliveries into it, a logistics link ending at
	/// it, meta-tagged items in its hopper's depot, or a harbour on an exit hopper's tile.
	/// Usefulness uses this to pick between its two ranking schemes.
	/// </summary>
	bool AnythingProviding ()
	{
		if (selectedFilterOwner is IGoodContainer goodContainer) {
			if (goodContainerUtil.DeliveringTo(goodContainer).Any()) {
				return true;
			}
			if (logisticsSystem.GetLinks().Any(l => l != null && (object) l.Item2 == selectedFilterOwner)) {
				return true;
			}
		}
		// hoppers
		AbstractHopper hopperCC = selectedFilterOwner as AbstractHopper;
		if (hopperCC is AbstractHopper depotStorageCC && depotStorageCC != null) {
			DepotStorageCC depo = depotStorageCC.GetTile ()?.depotStorage;
			if (depo != null) {
				if (depo.storage.StoredItems().Any(s => s != null && s.HasMeta())) {
					return true;
				}
			}
		}
		// exporthopper
		if (selectedFilterOwner is ExitHopperCC exitHopperCC && exitHopperCC != null) {
			if (exitHopperCC.GetTile()?.harbour != null) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Per-type version of AnythingProviding: the type counts as provided if a deliverer sends it,
	/// a linked source accepts or offers it, the hopper's depot holds a meta-tagged item of it, or
	/// an exit hopper next to a harbour can import it.
	/// </summary>
	bool IsProvided ([NotNull] ObjectType type)
	{
		// A null type is rejected with an exception rather than reported as not provided.
		if (type == null) {
			throw new ArgumentNullException(nameof(type));
		}
		if (selectedFilterOwner is IGoodContainer goodContainer) {
			if (goodContainerUtil.DeliveringTo(goodContainer).Any(oso => oso != null && oso.DeliveringTypes().Contains(type))) {
				return true;
			}
			// Only links whose target is the selected owner count; Item1 is treated as the source
			// end.
			foreach (var l in logisticsSystem.GetLinks().Where(l => l != null && (object) l.Item2 == selectedFilterOwner)) {
				if (l.Item1 is ILogisticsClient other) {
					if (other is ITypeFilterOwner otherFO && otherFO.GetTypeFilter().AcceptsType(type)) {
						return true;
					}
					if (other.ProvidedItems().Any(e => e != null && e.GetObjectType() == type)) {
						return true;
					}
				}
			}
		}
		// hoppers
		AbstractHopper hopperCC = selectedFilterOwner as AbstractHopper;
		if (hopperCC is AbstractHopper depotStorageCC && depotStorageCC != null) {
			DepotStorageCC depo = depotStorageCC.GetTile ()?.depotStorage;
			if (depo != null && depo.storage.StoredItems().Any(s => s != null && s.HasMeta() && s.GetObjectType() == type)) {
				return true;
			}
		}
		// exporthopper
		if (selectedFilterOwner is ExitHopperCC exitHopperCC) {
			if (exitHopperCC.GetTile()?.harbour != null) {
				if (itemInfoTool.CanBeImported(type)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Lower rank sorts first. With a supply: 1 if accepted, stocked or provided, otherwise 4.
	/// Without one: 1 if accepted or stocked, 2 if items of the type lie on visible tiles,
	/// otherwise 4. Rank 3 never occurs.
	/// </summary>
	int Usefulness ([NotNull] ObjectType type)
	{
		if (AnythingProviding()) {
			if (IsActive(type) || IsInStockpile(type) || IsProvided(type)) {
				return 1;
			}
		} else {
			if (IsActive (type) || IsInStockpile (type)) {
				return 1;
			}
			if (ItemsExist(type)) {
				return 2;
			}
		}
		return 4;
	}

	bool ItemsExist ([NotNull] ObjectType type)
	{
		// The count check comes first, so the tile scan runs only for types that have items.
		return tagRepo.CountItems (type) > 0 && tagRepo.AllByType(type).Any(ItemVisible);
	}
	
	static bool ItemVisible ([CanBeNull] GameObject i)
	{
		if (i == null) {
			return false;
		}
		Tile t1 = i.GetTile ();
		return t1 != null && t1.visible;
	}

	void ToggleGood ([NotNull] ObjectType type)
	{
		selectedFilterOwner?.GetTypeFilter().ToggleType(type);
		signalBus.Fire(new Signal.AcceptedGoodsChanged ());
	}

	[CanBeNull]
	string GetText ([NotNull] ObjectType type)
	{
		return selectedFilterOwner?.GetTypeFilterText(type);
	}

	bool CanPropagate ()
	{
		// Propagating needs somewhere to send the filter: logistics targets or exit hoppers on a
		// depot.
		return selectedFilterOwner != null && ((selectedFilterOwner is ILogisticsClient logisticsClient && logisticsClient.GetLogisticsTargets().Any()) || (selectedFilterOwner is DepotStorageCC depotStorageCC && depotStorageCC.hoppers.ExitHoppers.Any()));
	}

	/// <summary>
	/// Adds every accepted type into each downstream filter owner's accepted set. This is additive
	/// only: types the targets already accept are kept, and nothing is removed.
	/// </summary>
	void PropagateToOutputs ()
	{
		if (selectedFilterOwner != null) {
			if (selectedFilterOwner is ILogisticsClient client) {
				foreach (var target in client.GetLogisticsTargets()) {
					if (target is ITypeFilterOwner other) {
						foreach (ObjectType type in selectedFilterOwner.GetTypeFilter().acceptedtypes) {
							if (type != null) {
								other.GetTypeFilter().acceptedtypes.SafeAdd(type);
							}
						}
					}
				}
			}
		}
		if (selectedFilterOwner != null) {
			if (selectedFilterOwner is DepotStorageCC depoCC) {
				foreach (var target in depoCC.hoppers.ExitHoppers) {
					if (target is ITypeFilterOwner other) {
						foreach (ObjectType type in selectedFilterOwner.GetTypeFilter().acceptedtypes) {
							if (type != null) {
								other.GetTypeFilter().acceptedtypes.SafeAdd(type);
							}
						}
					}
				}
			}
		}
	}

	public override void UpdateUI ()
	{
		var container = CreateHeadLine(localization.Get("UI.ItemTypes.Title"), 3);
		// Enabled and highlighted states are callbacks re-run whenever one of the listed signals
		// fires.
		uiRepo.ButtonMiniIcon (container).UIIcon ("Stockpile").UIAction (PropagateToOutputs).UITooltip ("UI.PropagateToAll").UIEnabled (CanPropagate, typeof (Signal.InfoPanelNewSelection), typeof (Signal.InvalidateLogisticsPaths)).UIActive ().UIIconSize (20);

		uiRepo.ButtonMiniIcon (container).UIIcon ("star").UIAction (ToggleShowAll).UITooltip ("UI.ShowAll").UIHighlighted (() => ShowAll, typeof (Signal.InfoPanelNewSelection), typeof (Signal.EveryFifthSecond), typeof (Signal.ShowAllToggled)).UIActive ().UIIconSize (20);

		AddForbid (container);
		AddAllOrNothing (container);
		AddAcceptedTypes ();
	}

	void ToggleShowAll ()
	{
		ShowAll = !ShowAll;
		Debug.Log($"ShowAll = {ShowAll}");
		// The visible set depends on ShowAll, so the grid is rebuilt at once. The signal then
		// refreshes the star highlight.
		UpdateAcceptedTypes ();
		signalBus.Fire (new Signal.ShowAllToggled ());
	}

	void AddAllOrNothing ([NotNull] GameObject hp)
	{
		uiRepo.ButtonMiniIcon (hp).UIIcon ("Logistics").UIAction (ToggleLogisticsRequest).UITooltip ("UI.LogisticsRequest").UIEnabled (() => selectedFilterOwner != null && selectedFilterOwner.CanRequestFromLogisticsSystem (), typeof (Signal.InfoPanelNewSelection)).UIHighlighted (() => selectedFilterOwner != null && selectedFilterOwner.RequestingFromLogisticsSystem (), typeof (Signal.InfoPanelNewSelection), typeof (Signal.AcceptedGoodsChanged)).UIActive ().UIIconSize (20);
		uiRepo.ButtonMiniIcon (hp).UIIcon ("SelectAll").UIAction (AcceptAll).UITooltip ("UI.AcceptAll").UIActive ().UIIconSize (20);
		uiRepo.ButtonMiniIcon (hp).UIIcon ("SelectNone").UIAction (RefuseAll).UITooltip ("UI.RefuseAll").UIActive ().UIIconSize (20);
	}

	void AddForbid ([NotNull] GameObject hp)
	{
		uiRepo.ButtonMiniIcon (hp).UIIcon ("Forbid").UIAction (ToggleForbid).UITooltip ("UI.ForbidUsage").UIEnabled (() => selectedFilterOwner != null && (selectedFilterOwner is StockpileZoneCC || selectedFilterOwner is DepotStorageCC), typeof (Signal.InfoPanelNewSelection)).UIHighlighted (() => selectedFilterOwner != null && ((selectedFilterOwner is StockpileZoneCC szCC && szCC.ForbidUsage) || (selectedFilterOwner is DepotStorageCC dsCC && dsCC.ForbidUsage)), typeof (Signal.InfoPanelNewSelection), typeof (Signal.AcceptedGoodsChanged)).UIActive ().UIIconSize (20);
	}

	void ToggleForbid ()
	{
		if (selectedFilterOwner != null) {
			// Only stockpile zones and depots have a forbid flag; other owners leave the button
			// disabled.
			if (selectedFilterOwner is StockpileZoneCC szCC) {
				szCC.ForbidUsage = !szCC.ForbidUsage;
				signalBus.Fire (new Signal.AcceptedGoodsChanged ());
			}
			if (selectedFilterOwner is DepotStorageCC dsCC) {
				dsCC.ForbidUsage = !dsCC.ForbidUsage;
				signalBus.Fire (new Signal.AcceptedGoodsChanged ());
			}
		}
	}

	void ToggleLogisticsRequest ()
	{
		if (selectedFilterOwner != null) {
			selectedFilterOwner.ToggleRequestingFromLogisticsSystem ();
			signalBus.Fire (new Signal.AcceptedGoodsChanged ());
		}
	}

	[NotNull]
	IEnumerable<ObjectType> TypesToDisplay
	{
		// Types hidden from the user are left out. Matches are sorted by rank, then tier, then
		// localized name, and filtered by a case-insensitive substring of the search text.
		get {
			var allTypes = objectTypeRepo.ItemTypes.Where (t => !t.baseInfo.InvisibleToUser);
			// The lowest rank over all visible types, not just the matches. Types within one step
			// of it are shown unless ShowAll is set. For example, with min 1, ranks 1 and 2 show
			// and rank 4 hides; with min 4, all rank-4 types show.
			var minUsefulness = allTypes.Min(Usefulness);
			var typesToDisplay = from t in allTypes orderby Usefulness(t), t.baseInfo.Tier, t.localizedName where t.localizedName.ToLower().Contains(typeNamefilter.ToLower()) select t;
			var showAllTypes = typesToDisplay.Where (i => ShowAll || Usefulness (i) <= minUsefulness + 1);
			// With search text that matches only hidden types, the full match list is returned
			// instead, so a search never shows an empty grid.
			return (string.IsNullOrEmpty (typeNamefilter) || showAllTypes.Any ()) ? showAllTypes : typesToDisplay;
		}
	}

	void AddAcceptedTypes ()
	{
		var tf = uiRepo.InputField (gameObject, localization.Get ("UI.TypeNameFilter")).UIInputFieldOnEdit (UpdateFilter).UIInputFieldText (() => "", typeof (Signal.InfoPanelNewSelection)).GetComponentNotNull<TMP_InputField> ();
		// Registered with the lock manager, presumably so typing in the field doesn't trigger
		// other key bindings.
		lockManager.RegisterInputField (tf);
		typeContainer = uiRepo.ScrollableIconGridContainer (gameObject, out var gg, 200);
		iconGridContainer = gg.gameObject;
		UpdateAcceptedTypes ();
	}

	void UpdateFilter ([CanBeNull] string arg0)
	{
		// Null input becomes empty, which TypesToDisplay treats as matching everything.
		typeNamefilter = arg0 ?? "";
		UpdateAcceptedTypes ();
	}

	void UpdateAcceptedTypes ()
	{
		if (iconGridContainer == null) {
			throw new NullReferenceException (nameof (iconGridContainer));
		}
		// All cached buttons are hidden first; the loop below reactivates only the ones still to
		// be displayed.
		foreach (var type in buffer.Values) {
			type.SetActive (false);
		}
		var count = 0;
		foreach (var type in TypesToDisplay) {
			if (buffer.ContainsKey (type)) {
				buffer [type].SetActive (true);
			} else {
				var go = uiRepo.ButtonObjectType(iconGridContainer.NN("?"), type, TooltipPosition, TooltipPivot, TooltipAnchor).UIAction(() => ToggleGood(type)).UIHighlighted (() => IsAccepted (type), typeof (Signal.AcceptedGoodsChanged)).UIActive().UIText(()=>GetText(type) , typeof(Signal.EveryFifthSecond));
				buffer.Add (type, go);
			}
			var t = buffer [type]?.transform;
			if (t != null) {
				// Sibling index follows the enumeration order, so reused buttons take the new sort
				// order rather than their creation order.
				t.SetSiblingIndex (count++);
			}
		}
		StartCoroutine (ScrollToTop ());
	}

	/// <summary>
	/// Scroll value 1 is the top. It is set again after one frame so the value also holds after the
	/// grid's layout updates from the buttons just shown or hidden.
	/// </summary>
	IEnumerator ScrollToTop ()
	{
		if (typeContainer != null) {
			typeContainer.GetComponentNotNull<ScrollRect>().verticalScrollbar.NN("vsb").value = 1f;
		}
		yield return null;
		if (typeContainer != null) {
			typeContainer.GetComponentNotNull<ScrollRect>().verticalScrollbar.NN("vsb").value = 1f;
		}
	}

	void AcceptAll ()
	{
		selectedFilterOwner?.GetTypeFilter().SetAllToAccepted();
		signalBus.Fire(new Signal.AcceptedGoodsChanged ());
	}

	void RefuseAll ()
	{
		selectedFilterOwner?.GetTypeFilter().SetAllToRefused();
		signalBus.Fire(new Signal.AcceptedGoodsChanged ());
	}
}
