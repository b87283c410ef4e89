/*
 * Builds hauling tasks for player actors in a behaviour tree. Each public method checks the actor,
 * searches one source (loose items, logistics segments, ship cargo, harbour storage or workshop
 * tiles) and returns a Task chaining Goto, Pickup, Goto and Drop or Unload actions, or null when
 * nothing fits. Stockpile keeps a per-type cache of candidate items in availableItemsBuffered. A
 * quarter-second tick registered by the injected Init empties that cache two types at a time in
 * rotation. Without that tick, whole cache entries are never dropped.
 */
using System;
using System.Collections.Generic;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using System.Linq;

[Bind]
public class BehavioursLogistics
{
	/*
	 * BEHAVIOUR TREE HELPERS
	 */
	[CanBeNull]
	public Task Clean([CanBeNull] ActorCC actor)
	{
		return null;
	}

	/// <summary>
	/// Maps an item type to the items that passed Accessible when the list was built; entries go
	/// stale until the rotation removes the type or Stockpile takes an item out.
	/// </summary>
	[NotNull] private Dictionary<ObjectType, List<GameObject>>
		availableItemsBuffered = new Dictionary<ObjectType, List<GameObject>>();

	[Inject]
	private void Init([NotNull] EveryQuarterSecondManager everyQuarterSecond)
	{
		// Two types are dropped per tick, so with 40 item types each list survives at most 20
		// ticks, about five seconds, before being rebuilt.
		everyQuarterSecond.Register(() => { RemoveNextTypeFromCache(2); }, null, "availableItemsBuffered.Clear");
	}

	/// <summary>
	/// Rotation cursor into objectTypeRepo.ItemTypes; it only grows, and the modulo below maps it
	/// back into range.
	/// </summary>
	private int removeindex;

	/// <summary>
	/// Types with no cache entry still advance the cursor. Example: with 5 item types and
	/// removeindex 4, a call with count 2 removes the types at indices 4 and 0.
	/// </summary>
	private void RemoveNextTypeFromCache(int count)
	{
		if (availableItemsBuffered != null)
			for (var i = 0; i < count; i++)
			{
				var nextType = objectTypeRepo.ItemTypes[removeindex % objectTypeRepo.ItemTypes.Length];
				if (availableItemsBuffered.ContainsKey(nextType)) availableItemsBuffered.Remove(nextType);
				removeindex++;
			}
	}

	/// <summary>
	/// False for an item that has no tile or whose tile the actor cannot reach.
	/// </summary>
	public bool AccessibleForActor([NotNull] ActorCC actor, [NotNull] GameObject item)
	{
		var itemTile = item.GetTile();
		if (itemTile == null) return false;
		if (!actor.CanAccess(itemTile)) return false;
		return true;
	}

    /// <summary>
    /// Filter used when building the Stockpile cache. The workshop-input and harbour checks apply
    /// only on tiles with a building; belts, pickup inserters, train cargo and items with an active
    /// logistics job are excluded everywhere.
    /// </summary>
    private bool Accessible([NotNull] GameObject item, [NotNull] List<GameObject> cargoOnTrains)
    {
        if (!item.Available()) return false;
        var itemTile = item.GetTile();
        if (itemTile == null) return false;
        if (itemTile.belt != null) return false;
        if (itemTile.building != null)
        {
            if (itemTile.automaticWorkshop != null && itemTile.automaticWorkshop.InputTiles.Contains(itemTile))
                return false;
            if (itemTile.harbour != null) return false;
        }

        if (itemTile.pickupInserters != null) return false;
        if (cargoOnTrains.Contains(item)) return false;
        if (!NotReservedByLogisticsSystem(item)) return false;
        // Items already in a stockpile zone or depot are kept only if they have meta and
        // zoneManager.Stored does not report them stored for their type on that tile.
        if (itemTile.zone is StockpileZoneCC || itemTile.depotStorage != null)
        {
            if (!item.HasMeta()) return false;
            var iType = item.GetObjectType();
            if (zoneManager.Stored(itemTile, iType))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Find an item anywhere, take it to the nearest stockpile or depot that wants or is ok with it
    /// </summary>
    [CanBeNull]
    public Task Stockpile([CanBeNull] ActorCC actor)
	{
	    if (actor == null || actor.gameObject == null) return null;
	    if (actor.faction != Faction.Player) return null;
	    // An actor already carrying something gets no new stockpile task.
	    if (actor.GetComponent<CarryCC>().Real()?.carrying != null)
	        return null;
	    // Built once per call and passed into Accessible for any cache list built below.
	    var cargoOnTrains = locomotives.Where(l => l != null && l.train != null).SelectMany(l => l.train.Cargo)
	        .ToList();
	    // Negative-priority containers are left out; the rest are ordered by ascending priority,
	    // ties broken by actor.Dist2 to the container centre.
	    var allValidStockpiles = storageCcs
	        .Concat<IGoodContainer>(stockpileZones).Where(sp => sp != null && !(sp.GetPriority() < 0))
	        .OrderBy(sp => sp.GetPriority())
	        .ThenBy(sp => actor.Dist2(sp.GetCenter())).ToList();

	    // Types accepted by some container come first, then all other known types; Distinct keeps
	    // each type's first position, so accepted types are tried first.
	    var itemTypes = allValidStockpiles.Where(e => e != null).SelectMany(sp => sp.GetTypeFilter().acceptedtypes)
	        .Concat(objectTypeRepo.ItemTypes).Distinct().ToList();
	    foreach (var type in itemTypes)
	    {
	        if (type == null) throw new NullReferenceException("type");
	        List<GameObject> items = null;
	        // A cached list is reused as is; a missing one is built with Accessible and stored
	        // until the rotation removes it.
	        if (availableItemsBuffered.ContainsKey(type))
	        {
	            items = availableItemsBuffered[type];
	        }
	        else
	        {
	            items = tagRepo.AllByType(type).Where(i => Accessible(i, cargoOnTrains))
	                .ToList();
	            availableItemsBuffered.Add(type, items);
	        }

	        
	        // Cached items may have changed since the list was built, so availability, meta, reach
	        // and logistics jobs are checked again here.
	        var item = items.FirstOrDefault(i =>
	            i != null && i.Available() && i.HasMeta() && AccessibleForActor(actor,i) && logisticsJobManager.GetJobForItem(i) == null);
	        // If no container wants this type with a reachable free tile, the search moves on to
	        // the next type.
	        if (item != null)
	            if (allValidStockpiles.FirstOrDefault(sp => sp != null && sp.WantsToHave(type, false) &&
	                                                        sp.GetFreeTiles(type, false, false).Any(actor.CanAccess)) is
	                { } stock)
	                foreach (var targetTile in stock.GetFreeTiles(type, false, false).Where(actor.CanAccess))
	                {
	                    if (targetTile == null) throw new NullReferenceException("tile");
	                    // Taking the item out of the cached list stops later calls from picking
	                    // the same item before the type is rebuilt.
	                    availableItemsBuffered[type].NN("2").Remove(item);
                        // Only the first reachable free tile is used, since the loop returns on
                        // its first pass.
                        return taskFactory.Task().Init(taskFactory.Goto().Init(item),taskFactory.Pickup().Init(item),taskFactory.Goto().Init(targetTile, false, 300, 0.9f, true), taskFactory.Drop().Init(targetTile, item))
	                        .SetTexts(item.GetObjectType().localizedName);
	                }

	    }
	    return null;
	}


	private bool NotReservedByLogisticsSystem([NotNull] GameObject arg)
	{
		// True when the logistics job manager holds no active job for the item.
		return logisticsJobManager.GetActiveJob(arg) == null;
	}

	[NotNull] [Inject] private TagRepo tagRepo;
	[NotNull] [Inject] private RecipeUtil recipeUtil;
	[NotNull] [Inject] private TileEnumerator tileEnumerator;
	[NotNull] [Inject] private ZoneManager zoneManager;

	/// <summary>
	/// Agents carries stuff around. 
	/// </summary>
	[CanBeNull]
	public Task LogisticsSystem([CanBeNull] ActorCC actor)
	{
		if (actor == null || actor.gameObject == null) return null;
		if (actor.faction != Faction.Player) return null;
		// Takes the first on-foot segment whose item still exists, whose job is valid, whose item
		// and destination the actor can reach, and whose item has an active job.
		var segment = logisticsJobManager.RequestAvailableSegments().FirstOrDefault(s =>
			s != null && s.from != null && s.from.GetTransform() != null && s.ByFoot && s.job.item != null &&
			!s.job.JobInvalid() && s.from.GetTransform() != null && actor.CanAccess(s.job.item) &&
			actor.CanAccess(TileManager.Get(s.to.GetCenter())) &&
			logisticsJobManager.GetActiveJob(s.job.item) != null);

		if (segment != null)
		{
			// When the segment cannot begin, the whole job is cancelled, not just this segment.
			if (!segment.Begin())
			{
				logisticsJobManager.CancelJob(segment.job);
				return null;
			}

			var targettile = segment.targettile;
			if (targettile == null) throw new ArgumentNullException("segmentTargettile");
			// The item is freed from the job before pickup, and the segment is flagged reserved;
			// the drop is marked as coming from the logistics system.
			segment.job.Free(segment.job.item);
			segment.reserved = true;
			return taskFactory.Task().Init(taskFactory.Goto().Init(segment.job.item),
					taskFactory.Pickup().Init(segment.job.item), taskFactory.Goto().Init(targettile, false, 300, 0.9f, true),
					taskFactory.Drop().Init(targettile, segment.job.item, _fromLogisticsSystem: true))
				.SetTexts(segment.job.item.GetObjectType().localizedName);
		}

		return null;
	}

	[NotNull] [Inject] private ObjectTypeRepo objectTypeRepo;

	[CanBeNull] [InjectOptional] private ItemInfoTool itemInfoTool;

	/// <summary>
	/// Grabs items from ships cargo hold and unloads it into stockpiles
	/// </summary>
	[CanBeNull]
	public Task Unload([NotNull] ActorCC actor)
	{
	    if (actor.faction != Faction.Player) return null;
	    var ship = ShipCC.instance;
	    if (ship == null) return null;
	    // Only the first storage marked for unload is used, because every path in the loop body
	    // returns.
	    foreach (var itemstorage in ship.cargoHold.ItemsMarkedForUnload())
	    {
	        if (itemstorage == null) throw new NullReferenceException("itemstorage");
	        var found = TileNearShip(ship);
	        var dest = tileEnumerator.NearestTileWhere(ship.gameObject,
	            t => t != null && actor.CanAccess(t) && t.IsFreeSolidUnreservedTile(), 30);

	        // found and dest do not depend on the storage, so giving up here loses no other
	        // storage.
	        if (found == null || dest == null)
	            return null;
	        var itemstorageType = itemstorage.objectType;
	        if (itemstorageType == null) throw new ArgumentNullException("itemstorageType");
	        return taskFactory.Task().Init(taskFactory.Goto().Init(found, false, 300, 0.9f, false), taskFactory.Unload().Init(itemstorageType, dest))
	            .SetTexts(itemstorageType.localizedName);
        }

	    return null;
	}

	[CanBeNull]
	private Tile TileNearShip([NotNull] ShipCC ship)
	{
		if (ship == null) throw new ArgumentNullException("ship");
		// Returns a random walkable tile around the ship, or null when none is found.
		var pos = tileEnumerator.RandomTileAroundWhere(ship.gameObject, t => t != null && t.IsWalkable(), 2, 100);
		return pos;
	}

	[NotNull] [Inject] private TaskFactory taskFactory;
	[NotNull] [Inject] private List<StockpileZoneCC> stockpileZones;

	[NotNull] [Inject] private List<DepotStorageCC> storageCcs;
	[NotNull] [Inject] private List<LocomotiveCC> locomotives;
	[NotNull] [Inject] private List<HarbourCC> harbours;
	[NotNull] [Inject] private List<AutomaticWorkshopCC> autoworkshops;
	[NotNull] [Inject] private LogisticsJobManager logisticsJobManager;

	/// <summary>
	/// Unload cargo ship automagically.
	///
	/// Grabs items from the ships cargo hold and puts them in its output stockpiles.
	/// </summary>
	[CanBeNull]
	public Task UnloadAuto([NotNull] ActorCC actor)
	{
		if (actor.faction != Faction.Player) return null;
		var ship = ShipCC.instance;
		if (ship == null) return null;
		if (!actor.CanAccess(ship))
			return null;
		// Every output stockpile is paired with every cargo storage; the first pair with an
		// unloadable type, room and a free tile yields the task.
		foreach (var sp in ship.outputStockpiles)
		foreach (var item in ship.cargoHold.storages)
		{
			if (item.objectType == null) continue;
			if (!item.CanUnload()) continue;
			var type = item.objectType;
			if (!sp.CanTakeMoreOf(type)) continue;
			if (!sp.CanTakeMoreOf(type)) continue;
			var found = TileNearShip(ship);
			var dest = sp.GetFreeTiles(type).FirstOrDefault();
			if (found == null || dest == null)
				continue;
			// tounload is raised by one for each unload task handed out from this storage.
			item.tounload++;
			return taskFactory.Task().Init(taskFactory.Goto().Init(found, false, 300, 0.9f, false), taskFactory.Unload().Init(type, dest)).SetTexts(type.localizedName);
		}

		return null;
	}

	/// <summary>
	/// Moves stuff from Stockpiles to a Harbour destination.
	/// </summary>
	/// <param name="actor"></param>
	/// <returns></returns>
	[CanBeNull]
	public Task Export([NotNull] ActorCC actor)
	{
	    if (actor.faction != Faction.Player) return null;
	    // Only enabled harbours with export set are served.
	    var exportingHarbour = harbours.Where(h => h != null && h.enabled && h.export);
	    foreach (var dock in exportingHarbour)
	    {
	        // people holds items from the harbour's input stockpiles that the actor can reach and
	        // that pass AvailableElements.
	        var people = dock.inputStockpiles.AllItems().NotNull().Where(actor.CanAccess)
	            .AvailableElements();
	        foreach (var item in people)
	        {
	            var type = item.GetObjectType();
	            // Without an ItemInfoTool every type counts as exportable.
	            if (itemInfoTool != null && !itemInfoTool.CanBeExported(type)) continue;
	            // The export tile must have no hopper and room for one more item of the type.
	            var targetTile = dock.ExportTiles.FirstOrDefault(t => t != null && t.hopper == null && t.CanTakeOneMoreOf(type));
	            if (targetTile == null) continue;
	            var fromTile = item.GetTile();
	            if (fromTile == null) continue;
	            // The final HarbourRegister action ties the dropped item to this harbour.
	            return taskFactory.Task().Init(taskFactory.Goto().Init(fromTile, false, 300, 0.9f, false), taskFactory.Pickup().Init(item),
	                    taskFactory.Goto().Init(targetTile, false, 300, 0.9f, true), taskFactory.Drop().Init(targetTile, item),
	                    taskFactory.HarbourRegister().Init(item, dock.gameObject))
	                .SetTexts(type.localizedName);
            }
	    }

	    return null;
	}

	/// <summary>
	/// Moves goods a ship unloaded into a Harbour to the stockpile tiles that were reserved for their
	/// type when they were bought; the tile's import reservation passes to the drop.
	/// </summary>
	[CanBeNull]
	public Task Import([NotNull] ActorCC actor)
	{
	    if (actor.faction != Faction.Player) return null;
	    // In automation mode the exit hoppers take imports, so only hand-served harbours count.
	    foreach (var dock in harbours.Where(h => h != null && h.enabled && h.import && !h.automationMode))
	    {
	        // Imports stay held by the crane job that set them down; export tiles are left alone.
	        var imports = dock.storage.StoredItems().Where(i => i != null && i.HasMeta() && actor.CanAccess(i)
	            && (i.Available() || i.ReservedBy() is Depot.DepotCraneTransportJob && i.ReservedBy() != dock.currentJob)
	            && !dock.ExportTiles.Contains(i.GetTile()));
	        foreach (var item in imports)
	        {
	            var type = item.GetObjectType();
	            // Types with no reserved tile list are skipped.
	            if (!dock.ReservedTilesForImportGoods.TryGetValue(type, out var reserved)) continue;
	            var targetTile = reserved.FirstOrDefault(t => t != null && actor.CanAccess(t));
	            var fromTile = item.GetTile();
	            if (targetTile == null || fromTile == null) continue;
	            // The reservation is used up before the task is returned: the tile leaves the list
	            // and both counters drop, so each reserved tile serves one item.
	            reserved.Remove(targetTile);
	            targetTile.reservationCount--;
	            targetTile.reservationCountHarbour--;
	            // Items still held by a crane job are released so the pickup can take them.
	            if (!item.Available()) ReservedResources._Free(item);
	            return taskFactory.Task().Init(taskFactory.Goto().Init(fromTile, false, 300, 0.9f, false), taskFactory.Pickup().Init(item),
	                    taskFactory.Goto().Init(targetTile, false, 300, 0.9f, true), taskFactory.Drop().Init(targetTile, item))
	                .SetTexts(type.localizedName);
	        }
	    }

	    return null;
	}

	/// <summary>
	/// Used by agents to supply stuff to automatic workshops
	/// </summary>
	[CanBeNull]
	public Task SupplyAutoWorkshop([NotNull] ActorCC actor)
	{
	    if (actor.faction != Faction.Player) return null;
	    // Workshops fed by inserters are left to them.
	    foreach (var awc in autoworkshops.Where(e => e != null && e.enabled && actor.CanAccess(e) &&
	                                                 !e.IsServedByInserters()))
	    {
	        if (awc == null || !awc.inputStockpiles.AnyValid()) continue;
	        foreach (var job in awc.jobs)
	        {
	            // This check does not depend on the job, so a busy or occupied input tile skips
	            // every job of the workshop.
	            if (awc.InputTiles.Any(it => it != null && (!it.Available() || it.itemsOnTile.Any()))) continue;
	            if (!job.inputs.Any()) continue;
	            // A null result means the ingredients cannot be gathered, and the job is skipped.
	            var goods = recipeUtil.FetchIngredients(job.inputs, actor, awc.inputStockpiles, false, actor, awc);
	            if (goods == null) continue;
	            var t = taskFactory.Task().Init();
	            var i = 0;
	            foreach (var it in goods)
	            {
	                t.actions.Add(taskFactory.Goto().Init(it));
	                t.actions.Add(taskFactory.Pickup().Init(it));
	                // Goods are spread round-robin: with 2 input tiles and 3 goods they go to
	                // tiles 0, 1 and 0. Positions and tiles each wrap by their own count.
	                var targetpos = awc.InputPositions[i % awc.InputPositions.Count];
	                var targettile = awc.InputTiles[i % awc.InputTiles.Count];
	                if (targettile == null) throw new NullReferenceException("itile");
	                t.actions.Add(taskFactory.Goto().Init(targettile, false, 300, 0.9f, true));
	                t.actions.Add(taskFactory.Drop().Init(targettile, it, targetpos));
	                i++;
	            }

	            // The first job that gathers ingredients wins; texts use its first output and the
	            // workshop's type name.
	            return t.SetTexts(job.outputs[0].localizedName, awc.GetObjectType().localizedName);
	        }
	    }
	    return null;
	}

	/// <summary>
	/// Used by agents to unload stuff from automatic workshops
	/// </summary>
	[CanBeNull]
	public Task UnloadAutoWorkshop([NotNull] ActorCC actor)
	{
		if (actor.faction != Faction.Player) return null;
		// Workshops unloaded by inserters are left to them; each available item with meta on an
		// output tile goes to the first output stockpile with a free tile for its type.
		foreach (var awc in autoworkshops.Where(e => e != null && e.enabled && actor.CanAccess(e) &&
		                                             !e.IsUnloadedByInserters()))
		foreach (var it in awc.OutputTiles.Where(t => t != null).SelectMany(t => t.itemsOnTile).Where(i =>
			         i != null && i.Available() && i.HasMeta()))
		foreach (var stock in awc.outputStockpiles)
		{
			if (!it.HasMeta()) continue;
			var type = it.GetObjectType();
			var targettile = stock.GetFreeTiles(type).FirstOrDefault();
			if (targettile == null) continue;
			var t = taskFactory.Task().Init();
			t.actions.Add(taskFactory.Goto().Init(it));
			t.actions.Add(taskFactory.Pickup().Init(it));
			t.actions.Add(taskFactory.Goto().Init(targettile, false, 300, 0.9f, true));
			t.actions.Add(taskFactory.Drop().Init(targettile, it));
			t.SetTexts(type.localizedName, awc.GetObjectType().localizedName);
			return t;
		}

		return null;
	}
}
