/*
 * Implements a player stockpile zone that stores items on its tiles and takes part in logistics
 * both as a provider and as a requester. An injected ObjectTypeFilter decides which types it
 * wants. Free-tile queries combine that filter with each tile's own capacity and reservation
 * checks, and other logistics clients use these queries to choose drop targets. Fill state, stored
 * counts and provided items are all computed on demand by walking the zone's tiles and the items
 * on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using UI.BuildingEvaluators;

public class StockpileZoneCC : ZoneCC, IGoodContainer, ILogisticsClient, IWarningFlagTarget, ITypeFilterOwner, IPriorityOwner, INameOwner
{
	[NonSerialized]
	[NotNull]
	public List<ILogisticsClient> logisticsTargets = new List<ILogisticsClient>();

	public bool UseTypeFilterToRequest = true;

	[Inject]
	[NotNull]
	public LogisticsSystemStatusUtil statusUtil;

	public int priority = 2;

	[Inject]
	[NotNull]
	private ObjectPositionManager objectPositionManager;

	[Inject]
	[NotNull]
	public ObjectTypeFilter typeFilter;

	[Inject]
	[NotNull]
	public BuildabilityChecker buildabilityChecker;

	public bool ForbidUsage;

	public override string FenceObjectName()
	{
		return "FenceStockpile";
	}

	/// <summary>
	/// A tile counts as full if it holds any item, so two tiles with an item on only one give 0.5.
	/// A zone with no tiles reports 1.
	/// </summary>
	public float FillState()
	{
		if (!this.tiles.Any<Tile>())
		{
			return 1f;
		}
		return (from t in this.tiles
				select (!t.itemsOnTile.Any<GameObject>()) ? 0f : 1f).Average();
	}

	public int GetPriority()
	{
		return this.priority;
	}

	public void SetPriority(int val)
	{
		this.priority = val;
	}

	public Type BaseType()
	{
		return typeof(StockpileZoneCC);
	}

	public bool CanRequestFromLogisticsSystem()
	{
		return true;
	}

	public bool RequestingFromLogisticsSystem()
	{
		return this.UseTypeFilterToRequest;
	}

	public void ToggleRequestingFromLogisticsSystem()
	{
		this.UseTypeFilterToRequest = !this.UseTypeFilterToRequest;
	}

	public ObjectTypeFilter GetTypeFilter()
	{
		return this.typeFilter;
	}

	public string GetGameObjectName()
	{
		if (this != null && base.gameObject != null)
		{
			return base.gameObject.name;
		}
		return null;
	}

	public IEnumerable<ObjectType> RequestedTypes()
	{
		return this.typeFilter.acceptedtypes;
	}

	/// <summary>
	/// A count of zero is shown as a single space, so the entry appears blank.
	/// </summary>
	public string GetTypeFilterText([NotNull] ObjectType otype)
	{
		if (otype == null)
		{
			throw new ArgumentNullException("otype");
		}
		int storedAmount = this.GetStoredAmount(otype);
		if (storedAmount != 0)
		{
			return storedAmount.ToString();
		}
		return " ";
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool _TileValid([NotNull] Tile t)
	{
		if (t == null)
		{
			throw new ArgumentNullException("t");
		}
		return t.type.Walkable && t.IsBuildable && t.faction == Faction.Player && t.CanPlaceZone;
	}

	/// <summary>
	/// The override defers to buildabilityChecker rather than the static test above.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override bool TileValid([NotNull] Tile t)
	{
		return buildabilityChecker.CanBuildStockpile(t);
	}

	public int GetStoredAmount([NotNull] ObjectType ot)
	{
		if (ot == null)
		{
			throw new ArgumentNullException("ot");
		}
		return (from tile in this.tiles
				from go in tile.itemsOnTile
				where go != null && go.HasMeta() && go.GetObjectType() == ot
				select go).Count<GameObject>();
	}

	/// <summary>
	/// True when at least one available tile passes the filter and can take one more of this type.
	/// </summary>
	public bool CanTakeMoreOf(ObjectType output, bool logisticsSystem = false)
	{
		if (output == null)
		{
			throw new ArgumentNullException("output");
		}
		return GetFreeTiles(output, false, false).Any<Tile>();
	}

	/// <summary>
	/// After the base registers the tile, items already lying on it have their height and position
	/// recomputed.
	/// </summary>
	protected override void AddTile(Tile t)
	{
		base.AddTile(t);
		using (IEnumerator<GameObject> enumerator = t.itemsOnTile.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GameObject go = enumerator.Current;
				objectPositionManager.UpdateHeightAndPosition(
					t,
					go);
			}
		}
	}

	public List<ILogisticsClient> GetLogisticsTargets()
	{
		return this.logisticsTargets;
	}

	public IEnumerable<GameObject> ProvidedItems()
	{
		return from tile in this.tiles
			   from go in tile.itemsOnTile
			   select go;
	}

	/// <summary>
	/// The filter is bypassed here (ignoreFilter is true), so the result is the first tile that can
	/// take one more of the item's type, or null if there is none.
	/// </summary>
	public Tile AvailableTileForLogisticsSystem(GameObject go, ILogisticsClient logisticsClient)
	{
		if (go == null)
		{
			Debug.LogException(new Exception("go is null"));
			return null;
		}
		if (!go.HasMeta())
		{
			Debug.LogException(new Exception($"No meta for {go}"));
			return null;
		}
		ObjectType objectType = go.GetObjectType();
		return this.GetFreeTiles(objectType, true, false).FirstOrDefault<Tile>();
	}

	/// <summary>
	/// With a null type, any available tile that is empty and has no reservations qualifies.
	/// Otherwise the filter is checked first unless ignored, and then each available tile is asked
	/// whether it can take one more, optionally ignoring harbour reservations.
	/// </summary>
	public IEnumerable<Tile> GetFreeTiles(ObjectType otype, bool ignoreFilter = false, bool ignoreHarbourReservation = false)
	{
		if (otype == null)
		{
			return from t in this.tiles.AvailableElements()
				   where !t.itemsOnTile.Any<GameObject>() && t.reservationCount == 0
				   select t;
		}
		if (!ignoreFilter && !this.typeFilter.AcceptsType(otype))
		{
			return Enumerable.Empty<Tile>();
		}
		return from t in tiles.AvailableElements()
			   where t.CanTakeOneMoreOf(otype, ignoreHarbourReservation)
			   select t;
	}

	public bool WantsToHave([NotNull] GameObject item, bool logisticsSystem)
	{
		if (!item.HasMeta())
		{
			return false;
		}
		ObjectType objectType = item.GetObjectType();
		return this.typeFilter.AcceptsType(objectType);
	}

	public bool WantsToHave([NotNull] ObjectType _type, bool logisticsSystem)
	{
		return this.typeFilter.AcceptsType(_type);
	}

	/// <summary>
	/// An empty filter means the zone requests nothing.
	/// </summary>
	public bool WantsToHaveAnything()
	{
		return this.typeFilter.acceptedtypes.Count > 0;
	}

	public override ValueTuple<bool, string> Warning()
	{
		return statusUtil.Warning(this, false);
	}
}
