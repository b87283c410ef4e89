/*
 * A farm zone that sorts each of its tiles into a work state with GetState and builds the ToTill,
 * ToPlant and ToHarvest lists from that state. Warning checks conditions in a fixed order and
 * returns the first matching status key, flagged true for blocking problems and false for
 * progress. The chosen planttype sets the outputs: its MinesTo recipe string is parsed into
 * product types, and ToggleProduct adds them to every output stockpile's filter. Subclasses change
 * the behavior through NeedsTilling, NeedsWatering, PlantOnTile, TileValid and
 * GetPossibleProducts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class FarmZoneCC : ZoneCC, IProductionStatus, IWarningFlagTarget, IFarmProductionSelection, IOutputStockpiles, IPriorityOwner
{
	public int priority = 2;
	/// <summary>
	/// Null means no product is chosen: Warning then reports Paused, and ToPlant stops filtering by
	/// tile type.
	/// </summary>
	public ObjectType planttype;

	[Inject] [NotNull] protected ObjectTypeRepo objectTypeRepo;

	[Inject] [NotNull] private ObjectDestroyer objectDestroyer;
	[Inject] [NotNull] public StockpileCollection outputStockpiles;
	[Inject] [NotNull] private FactionUtil factionUtil;

	[Inject] [NotNull] protected FarmBuildabilityChecker farmBuildabilityChecker;

	public override string FenceObjectName()
	{
		return "FenceFarm";
	}

	public int GetPriority()
	{
		return priority;
	}

	public void SetPriority(int val)
	{
		priority = val;
	}

	/// <summary>
	/// When either flag is false, GetState never returns TILL or WATER for this zone.
	/// </summary>
	public virtual bool NeedsTilling => true;
	public virtual bool NeedsWatering => true;

	public Recipe CurrentRecipe()
	{
		return null;
	}

	public float CurrentCompletion()
	{
		return 0;
	}

	/// <summary>
	/// Returns an empty sequence when there is no plant type or it has no mineable info; Distinct
	/// drops duplicates when MinesTo lists a type twice.
	/// </summary>
	public IEnumerable<ObjectType> DeliveringTypes()
	{
		var ie = new List<ObjectType>();
		if (planttype != null)
		{
			var mineableInfo = planttype.mineableInfo;
			if (mineableInfo != null)
			{
				ie.AddRange(Util.ParseRecipeString(mineableInfo.MinesTo).Select(objectTypeRepo.Get));
			}
		}

		return ie.Distinct();
	}

	public override bool TileValid([NotNull] Tile t)
	{
		// Passing false accepts only tiles with no plant or a non-tree plant.
		return farmBuildabilityChecker.TileValid(t, false);
	}


	public virtual bool PlantOnTile([CanBeNull] Tile t)
	{
		return true;
	}

	public StockpileCollection OutputStockpiles => outputStockpiles;

	/// <summary>
	/// Resolution: Assume that one type of plant produces only one type of product.
	/// </summary>
	[CanBeNull]
	private ObjectType GetOutputType()
	{
		// Yields null if any link from planttype to MinesTo is null, otherwise only the first
		// parsed type, per the assumption above.
		return planttype?.mineableInfo?.MinesTo == null
			? null
			: Util.ParseRecipeString(planttype.mineableInfo.MinesTo).Select(objectTypeRepo.Get).FirstOrDefault();
	}

	/// <summary>
	/// Order matters: a grown plant returns HARVEST before PlantOnTile is checked, so it is
	/// harvested even on a tile the zone would not plant. After that come tilling, then watering,
	/// then planting. Example: an empty, untilled tile in a zone that needs tilling gives TILL, not
	/// PLANT.
	/// </summary>
	public TileState GetState([CanBeNull] Tile t)
	{
		if (t == null) return TileState.IGNORE;
		var pc = t.plant;
		if (pc != null)
		{
			var component = pc.GetComponent<PlantCC>();
			if (component != null && component.IsGrown)
			{
				return TileState.HARVEST;
			}
		}

		if (!PlantOnTile(t)) return TileState.IGNORE;

		// Anything other than a true result from IsTilled counts as untilled.
		if (NeedsTilling && t.IsTilled() != true)
			return TileState.TILL;

		// Watering applies only to tiles that already have a farmLand object.
		if (NeedsWatering && t.farmLand != null && t.farmLand.NeedsWater)
			return TileState.WATER;

		// then, plant and harvest:
		if (pc == null)
			return TileState.PLANT;

		// Grown plants returned earlier, so a plant reaching here has not grown; a plant without a
		// PlantCC throws.
		var plantCc = pc.GetComponent<PlantCC>();
		if (plantCc == null) throw new ArgumentNullException("pc");
		return !plantCc.IsGrown
			? TileState.GROW
			: TileState.HARVEST;
	}

	public override void RemoveTile(Tile t)
	{
		if (t == null) throw new ArgumentNullException("t");
		base.RemoveTile(t);
		// Removing a tile from the zone also destroys its farmLand object.
		if (t.farmLand != null) objectDestroyer.Destroy(t.farmLand.gameObject);
	}

	public enum TileState
	{
		TILL,
		WATER,
		PLANT,
		GROW,
		HARVEST,
		IGNORE
	}

	/// <summary>
	/// The first match wins, and the blocking checks (true) all come before the progress statuses
	/// (false). Example: a zone with no plant type reports Paused whatever its stockpiles hold.
	/// </summary>
	public override ValueTuple<bool, string> Warning()
	{
		if (planttype == null) return (true, "Farm.Status.Paused");
		if (!outputStockpiles.NotNull().Any()) return (true, "Farm.Status.NoOutput");
		// Warns only when no stockpile accepts the product; when the output type is null, the
		// lambda is true and this status never fires.
		if (outputStockpiles.NotNull().None(sp =>
		{
			var outputType = GetOutputType();
			return outputType == null || sp?.GetTypeFilter().AcceptsType(outputType) == true;
		})) return (true, "Farm.Status.NoOutputForProduct");
		if (InvalidTerrain()) return (true, "Farm.Status.InvalidTerrain");
		if (Split) return (true, "Status.ZoneSplit");
		// Passing true ignores tool level, so NoWorkers means nobody can work at all; the second
		// call adds the tool check and gives NoTool.
		if (NoFarmWorkers(true)) return (true, "Farm.Status.NoWorkers");
		if (NoFarmWorkers(false)) return (true, "Farm.Status.NoTool");
		if (ToHarvest().Any()) return (false, "Farm.Status.Harvest");
		if (ToPlant().Any()) return (false, "Farm.Status.Plant");
		if (ToTill().Any()) return (false, "Farm.Status.Till");
		if (tiles.Any(t => t.farmLand != null && t.farmLand.NeedsWater)) return (false, "Farm.Status.Water");
		return (false, "Farm.Status.Operational");
	}

	/// <summary>
	/// True when no player unit has Agriculture priority, can reach the first zone tile and, unless
	/// ignoretool, meets the required tool level. An empty zone always yields true. With planttype
	/// null, the level comparison is against null and is false.
	/// </summary>
	private bool NoFarmWorkers(bool ignoretool)
	{
		return !factionUtil.All(Faction.Player).Any(ac =>
			ac != null &&
			ac.workSystem.preference.GetTaskPriority("Agriculture") &&
			(ignoretool || ac.workSystem.skillEvaluator.GetToolLevel("Agriculture") >=
				planttype?.mineableInfo?.RequiredToolLevel) &&
			(tiles.Any() && ac.CanAccess(tiles.FirstOrDefault().NN("tiles.FirstOrDefault()")))
		);
	}

	public bool InvalidTerrain()
	{
		// True only when the plant names tile types and no tile's FarmTypeName occurs in that
		// string. string.Contains makes this a substring test, unlike the comma split in ToPlant.
		return planttype != null &&
			planttype.plantInfo != null &&
			!String.IsNullOrEmpty(planttype.plantInfo.GrowsOnTile) &&
			tiles.None(t => t != null && planttype.plantInfo.GrowsOnTile.Contains(t.FarmTypeName));
	}

	public void PropagateToOutputs([CanBeNull] IGoodContainer stockpileZoneCc)
	{
		// Only adds product types to each stockpile filter; types from an earlier product are not
		// removed.
		if (planttype?.mineableInfo != null)
			foreach (var type in Util.ParseRecipeString(planttype.mineableInfo.MinesTo))
				foreach (var str in outputStockpiles.NotNull())
					str.GetTypeFilter().AddType(objectTypeRepo.Get(type));
	}

	[NotNull]
	public IEnumerable<Tile> ToTill()
	{
		// Tiles holding items are left out. The query is lazy, so GetState runs again on every
		// enumeration.
		return
			from t in tiles
			where GetState(t) == TileState.TILL
			where t.FreeOfItems()
			select t;
	}

	[NotNull]
	[ItemNotNull]
	public IEnumerable<Tile> ToPlant()
	{
		// GrowsOnTile is split on commas and matched exactly against the tile type name; a null or
		// empty value allows any tile.
		string planttiles = planttype?.plantInfo?.GrowsOnTile;

		return
			from t in tiles
			where GetState(t) == TileState.PLANT
			where string.IsNullOrEmpty(planttiles) || planttiles.CommaSplit().Contains(t.type.name)
			where t.FreeOfItems()
			select t;
	}

	[NotNull]
	public IEnumerable<Tile> ToHarvest()
	{
		// Unlike tilling and planting, harvesting does not require the tile to be free of items.
		return tiles.Where(t => GetState(t) == TileState.HARVEST);
	}

	/// <summary>
	/// Only crop types; GroveZoneCC swaps this for trees.
	/// </summary>
	public virtual IEnumerable<ObjectType> GetPossibleProducts()
	{
		return
			objectTypeRepo.All
				.Where(t => t.plantInfo?.IsCrop ?? false);
	}

	public bool IsProductActive([CanBeNull] ObjectType t)
	{
		return planttype == t;
	}

	public bool IsProductBuildable([CanBeNull] ObjectType o)
	{
		// Whether the product can grow is left to its plantInfo.CanGrowHere for the zone's tiles.
		return o != null && o.plantInfo != null && o.plantInfo.CanGrowHere(tiles);
	}

	public void ToggleProduct([CanBeNull] ObjectType t)
	{
		// A null argument clears the product, and the zone then reports Paused.
		planttype = t;
		PropagateToOutputs(null);
	}

	[ItemNotNull]
	public IEnumerable<GameObject> ItemsInTheWay()
	{
		// Lists items on untilled tiles, which keep those tiles out of ToTill because it requires
		// FreeOfItems.
		return 
			from t in tiles 
			where !t.IsTilled()
			from e in t.itemsOnTile select e;
	}
}
