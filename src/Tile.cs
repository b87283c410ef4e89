/*
 * Keeps the contents of one map cell: the objects registered on it (kept in two lists, stuff and
 * items), shortcut fields for particular controllers found among them, the claim and faction, and
 * visibility. Register and Unregister keep the lists, shortcuts and flags in step and then refresh
 * the nav graph for the tile and its neighbours. ProcessDrop, RegisterDrop and ProcessPickup wrap
 * them with events, unlock tracking and item rearranging. TileClaim holds the claim and its
 * faction. TileExt adds distance, walkability and stacking-capacity queries that read the counters
 * and shortcuts set here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public partial class Tile
{
    public int x;
    public int y;
    
    /// <summary>
    /// Faction is read through this claim, so changing the claim changes the tile's faction.
    /// </summary>
    [NotNull] public TileClaim claim = new TileClaim();       
	/// <summary>
	/// Cleared by Unregister once no items remain on the tile.
	/// </summary>
	public ILogisticsClient logisticsTarget; 
    [NotNull] public TileInfo type;
    public GameObject foundation;
    public ZoneCC zone;
    public RoadCC road;
    public GameObject building;
    public DepotStorageCC depotStorage;
    public GarbageDumpCC garbageDump;
    public HarbourCC harbour;
    public PlantCC plant;
    public ConveyorBeltCC belt;
    public AbstractHopper hopper;
    public AutomaticWorkshopCC automaticWorkshop;
    /// <summary>
    /// Backing list; it may hold destroyed objects, which the stuffOnTile enumerator skips.
    /// </summary>
    [NotNull] public readonly List<GameObject> _stuffOnTile = new List<GameObject>();
    /// <summary>
    /// Backing list for item objects; itemsOnTile enumerates it without nulls.
    /// </summary>
    [NotNull] public readonly List<GameObject> _itemsOnTile = new List<GameObject>();
    [NotNull] public List<SemaphoreCC> semaphores = new List<SemaphoreCC>();
    
    public bool visible;
    public GameObject autoRemoveScenery;
    
    /// <summary>
    /// Items promised to this tile but not yet dropped; stacking checks add this to the current
    /// item count.
    /// </summary>
    public int reservationCount;
    /// <summary>
    /// Part of reservationCount that CanTakeOneMoreOf can subtract when asked to ignore harbour
    /// reservations.
    /// </summary>
    public int reservationCountHarbour;
    /// <summary>
    /// Type expected on an empty tile, so stacking checks reject other types before the first item
    /// lands; ProcessDrop clears it.
    /// </summary>
    public ObjectType incomingObjectType;
    
    public bool hasMountain;
    [CanBeNull] public FarmLandCC farmLand;
    
    [NotNull] private readonly GameObjectManager gameObjectManager;
    [NotNull] private readonly UnlockChecker unlockChecker;
    [NotNull] private readonly ObjectPositionManager positionManager;
    [NotNull] private SignalBus signalBus;
    
    [NotNull] public readonly SubTile SubTileHigh;
    [NotNull] public readonly SubTile SubTileLow;

    public bool HasTrack;
    public GameObject marker;
    /// <summary>
    /// Null when no inserter is registered; the list is created on the first RegisterInserter and
    /// dropped when it empties.
    /// </summary>
    public List<InserterCC> pickupInserters;

    // Events
    public event Action<GameObject> OnDrop;
    public event Action<GameObject> OnPickup;

    public Faction faction => claim.faction;
    
    /// <summary>
    /// True only when the stuff and item counts match and there is no road.
    /// </summary>
    public bool CanPlaceZone => stuffOnTile.Count() == itemsOnTile.Count() && road == null;
    
    /// <summary>
    /// Same test, but objects whose type has plantInfo are left out of both counts, so plants don't
    /// block a zone.
    /// </summary>
    public bool CanPlaceZoneAllowPlants => stuffOnTile.Count(s => s != null && s.HasMeta() && s.GetObjectType().plantInfo == null) 
                                           == itemsOnTile.Count(s => s != null && s.HasMeta() && s.GetObjectType().plantInfo == null) && road == null;

    [NotNull] [ItemNotNull]
    public IEnumerable<GameObject> stuffOnTile
    {
        get
        {
            foreach (var o in _stuffOnTile)
            {
                if (o != null)
                    yield return o;
            }
        }
    }
    
    [NotNull] [ItemNotNull]
    public IEnumerable<GameObject> itemsOnTile
    {
        get
        {
            foreach (var o in _itemsOnTile)
            {
                if (o != null)
                    yield return o;
            }
        }
    }

    public Tile(int _x, int _y, [NotNull] ObjectType _objectType, 
        [NotNull] GameObjectManager gameObjectManager,
        [NotNull] UnlockChecker unlockChecker,
        [NotNull] SignalBus signalBus,
        [NotNull] ObjectPositionManager positionManager)
    {
        // Throws before anything is assigned, so a tile is never built without a type.
        ObjectType _obj = _objectType ?? throw new ArgumentNullException(nameof(_objectType));

        this.gameObjectManager = gameObjectManager;
        this.unlockChecker = unlockChecker;
        this.signalBus = signalBus;
        this.positionManager = positionManager;
        
        SubTileLow = new SubTile(this, false);
        SubTileHigh = new SubTile(this, true);
        
        x = _x;
        y = _y;

        // The type comes from the object type's tileInfo, passed through NN with a message naming
        // the object type.
        type = _obj.tileInfo.NN("tileinfo for " + _obj.name);

        // Runs last because it needs x and y already set.
        UpdateNavMesh();
    }

    public void RegisterInserter([NotNull] InserterCC inserter)
    {
        if (inserter == null)
            throw new ArgumentNullException(nameof(inserter));

        // The list is created lazily; adding an inserter twice is ignored.
        pickupInserters ??= new List<InserterCC>();

        if (!pickupInserters.Contains(inserter))
        {
            pickupInserters.Add(inserter);
        }
    }

    public void UnregisterInserter([NotNull] InserterCC inserter)
    {
        if (inserter == null) return;

        if (pickupInserters != null)
        {
            if (pickupInserters.Contains(inserter))
            {
                pickupInserters.Remove(inserter);
            }

            // Setting the list back to null keeps it null exactly when there are no inserters.
            if (!pickupInserters.Any())
            {
                pickupInserters = null; //No memory waste
            }
        }
    }

    public void ProcessDrop([NotNull] in GameObject go, in Vector3? exactPosition = null, bool smokeCloud = true, bool rotate = true)
    {
        if (go == null)
            throw new ArgumentNullException(nameof(go));

        // The drop fulfils any announced incoming type, so it is cleared before the object is
        // placed.
        incomingObjectType = null;
		
		ProcessDropOnGround(in go, in exactPosition, smokeCloud, rotate);
    }

    public void RegisterDrop(GameObject go)
    {
        // Register runs first so the object is counted before the drop event is raised.
        Register(in go);
        
        if (faction == Faction.Player)
        {
            unlockChecker.RegisterType(go);
        }

        OnDrop?.Invoke(go);

        if (!visible)
        {
            // Objects dropped on a hidden tile are hidden too; MakeVisible shows them again later.
            VisibilityUpdater.MakeInvisible(go);
        }
    }

    public void MakeVisible()
    {
        visible = true;

        foreach (var o in stuffOnTile)
        {
            // Objects carrying an OreVisibilityUpdater are left out of the generic reveal; their
            // popup is still shown.
            if (!o.HasComponent<OreVisibilityUpdater>())
            {
                VisibilityUpdater.MakeVisible(o);
            }

            var popupCC = o.GetComponent<PopupCC>();
            if (popupCC)
            {
                popupCC.MakeVisible();
            }
        }
        if (farmLand != null && farmLand.gameObject != null)
            VisibilityUpdater.MakeVisible(farmLand.gameObject);

        if (foundation != null)
        {
            VisibilityUpdater.MakeVisible(foundation);
        }

        if (marker != null)
        {
            VisibilityUpdater.MakeVisible(marker);
        }

        if (autoRemoveScenery != null)
        {
            VisibilityUpdater.MakeVisible(autoRemoveScenery);
        }
    }

    public void ProcessPickup([NotNull] GameObject go, [CanBeNull] GameObject carrier = null, bool arrange = true)
    {
        // The object leaves the lists before it is parented to the carrier and before OnPickup
        // fires.
        Unregister(in go);
        
        if (carrier != null)
            go.SetParent(carrier);
        
        OnPickup?.Invoke(go);
        
        // After Unregister the object should be in neither list; if it still is, this is logged as
        // an exception rather than thrown.
        if (itemsOnTile.Contains(go)) Debug.LogException(new Exception($"ProcessPickup !itemsOnTile.Contains({go})"));
        if (stuffOnTile.Contains(go)) Debug.LogException(new Exception($"ProcessPickup !stuffOnTile.Contains({go})"));

        // With arrange set, every remaining item gets its height and position recomputed to close
        // the gap.
        if (arrange)
        {
            foreach (var it in itemsOnTile.Where(e => e != null))
            {
                this.positionManager.UpdateHeightAndPosition(this, it);
            }
        }
    }
    public void Unregister([NotNull] in GameObject go)
    {
        if (go == null)
            throw new ArgumentNullException(nameof(go));

        if (_stuffOnTile.Contains(go))
        {
            _stuffOnTile.Remove(go);
        }
        if (_itemsOnTile.Contains(go))
        {
            _itemsOnTile.Remove(go);   
        }

        if (autoRemoveScenery == go)
            autoRemoveScenery = null;

        // Compares against the object's FarmLandCC, so an object without one leaves a non-null
        // farmLand in place.
        if (farmLand == go.GetComponent<FarmLandCC>())
            farmLand = null;

        if (foundation == go)
        {
            foundation = null;
        }

        if (go.HasMeta())
        {
            var ot = go.GetObjectType();
             
            // Building is cleared only when this exact object is the building, so removing a
            // second building keeps the main one.
            if (ot.buildingInfo != null && building == go)
            {
                building = null;
            }
             
            if (ot.trackInfo != null)
            {
                // Another track may remain, so the flag is recomputed from the remaining stuff
                // instead of being cleared.
                HasTrack = stuffOnTile.Any(s => s.GetComponent<TrackCC>() != null);
            }

            if (ot.roadInfo != null)
            {
                road = null;
            }
        }

        if (go.GetComponent<MountainCC>() != null)
        {
            hasMountain = false;
        }
        
        // Shortcuts are rebuilt from the remaining stuff before the nav graph is refreshed.
        UpdateShortcuts();
        UpdateNavMesh();

        if (!itemsOnTile.Any())
        {
            logisticsTarget = null;
        }
    }

    /// <summary>
    /// Null tiles are skipped; the tile's own ChildHeight is passed to the nav graph.
    /// </summary>
    private void UpdateNavMesh([CanBeNull] Tile tile)
    {
        if (tile == null) return;
        
        NavGraphMaster.UpdateTile(tile, tile.type.ChildHeight);
    }
    
    /// <summary>
    /// Refreshes the tile and its eight neighbours, since a change here can affect paths through
    /// adjacent cells.
    /// </summary>
    public void UpdateNavMesh()
    {
        UpdateNavMesh(this);
        UpdateNavMesh(TileManager.Get(x+1, y+1));
        UpdateNavMesh(TileManager.Get(x+1, y));
        UpdateNavMesh(TileManager.Get(x+1, y-1));
        UpdateNavMesh(TileManager.Get(x, y+1));
        UpdateNavMesh(TileManager.Get(x, y));
        UpdateNavMesh(TileManager.Get(x, y-1));
        UpdateNavMesh(TileManager.Get(x-1, y+1));
        UpdateNavMesh(TileManager.Get(x-1, y));
        UpdateNavMesh(TileManager.Get(x-1, y-1));
    }
    
    public void Register([NotNull] in GameObject go)
    {
        if (go == null)
            throw new ArgumentNullException(nameof(go));

        // A duplicate only logs a warning; the Contains checks below keep the lists free of
        // repeats.
        if (_stuffOnTile.Contains(go))
        {
            Debug.LogWarning($"stuffOnTile already contains({go},{x}-{y})");
        }

        // Without meta the type can't be read, so nothing is registered and the method returns
        // early.
        if (!go.HasMeta())
        {
            Debug.LogException(new Exception($"No meta for ({go.name},{x}-{y})"));
            return;
        }
        var ot = go.GetObjectType();
        
        if (ot.AddedToStuffOnTile)
        {
            if (!stuffOnTile.Contains(go))
                _stuffOnTile.Add(go);
        }
        if (ot.IsItem)
        {
            if (!_itemsOnTile.Contains(go))
                _itemsOnTile.Add(go);
        }

        if (ot.baseInfo.IsAutoRemoveScenery)
            autoRemoveScenery = go;
        
        if (ot.farmLandInfo != null)
        {
            farmLand = go.GetComponent<FarmLandCC>();
        }
        
        if (ot.mountainInfo != null)
        {
            hasMountain = true;
        }
             
        if (ot.foundationInfo != null)
        {
            foundation = go;
        }

        if (ot.buildingInfo != null)
        {
            // A depot whose depotInfo.Type is "Storage" becomes the building only when none is set
            // yet, and never replaces one; any other building overwrites the field.
            if (building == null || ot.depotInfo == null || ot.depotInfo.Type != "Storage") // Depots with Storage style should not be the main building
                building = go;
        }

        if (ot.roadInfo != null)
        {
            road = go.GetComponent<RoadCC>();
        }

        UpdateShortcuts();

        // OR-ed in, so registering a non-track object never clears an existing track flag.
        HasTrack |= ot.trackInfo != null;
        
        
        UpdateNavMesh();
    }

    /// <summary>
    /// Clears the six shortcuts assigned below, then fills them from every
    /// MetaWorldObjectController on the stuff. When two components match the same type, the later
    /// one in enumeration order wins.
    /// </summary>
    private void UpdateShortcuts()
    {
        depotStorage = null;
        garbageDump = null;
        harbour = null;
        belt = null;
        hopper = null;
        automaticWorkshop = null;

        foreach (var metaWorldObjectController in stuffOnTile.Where(s => s != null)
                                                      .SelectMany(c => c.GetComponents<MetaWorldObjectController>())
                                                      .Where(e => e != null))
        {
            if (metaWorldObjectController is HarbourCC controller)
            {
                harbour = controller;
            }
            if (metaWorldObjectController is DepotStorageCC resourceStorage)
            {
                depotStorage = resourceStorage;
            }
            if (metaWorldObjectController is GarbageDumpCC garbageDumpCC)
            {
                garbageDump = garbageDumpCC;
            }
            if (metaWorldObjectController is ConveyorBeltCC beltCC)
            {
                belt = beltCC;
            }
            if (metaWorldObjectController is AbstractHopper hopperCC)
            {
                hopper = hopperCC;
            }
            if (metaWorldObjectController is AutomaticWorkshopCC workshopCC)
            {
                automaticWorkshop = workshopCC;
            }
            if (metaWorldObjectController is PlantCC plantCC)
            {
                plant = plantCC;
            }
        }
    }
    
	/// <summary>
	/// Stacking needs a zone, depot storage, harbour or garbage dump, and is turned off whenever a
	/// hopper is present.
	/// </summary>
	public bool SupportsStacking
    {
        get
        {           
            return (zone != null || depotStorage != null || harbour != null || garbageDump != null) && hopper == null;
        }
    }

    /// <summary>
    /// High stacking needs depot storage whose type is HighCapacity; EmptyStackSpots and
    /// CanTakeOneMoreOf then use HighStackCountCalc instead of StackCount.
    /// </summary>
    public bool SupportsHighStacking => depotStorage != null && depotStorage.type.HighCapacity;
    
    public bool IsBuildable => type.BuildableGround || foundation != null; 
    /// <summary>
    /// Fertile when the ground type is fertile, or when a foundation's foundationInfo has
    /// MakesGroundFertile; otherwise false.
    /// </summary>
    public bool IsFertile
    {
        get
        {
            if (!type.Fertile)
            {
                if (foundation != null && foundation.HasMeta())
                {
                    return foundation.GetObjectType().foundationInfo?.MakesGroundFertile ?? false;
                }

                return false;
            }

            return true;
        }
    }

    [CanBeNull]
    public T GetComponentOnStuff<T>()
    {
        // The zone is checked first, so it wins over matching components on the stuff.
        var zoneCC = zone;
        if (zoneCC != null)
            if (zoneCC is T zone)
                return zone;
        
        // Searches every component on every object and returns the first of type T, or the default
        // when none is found.
        return stuffOnTile.SelectMany(s => s.GetComponents<Component>()).OfType<T>().FirstOrDefault(); 
    }

    public float GetRotationForNextItem([NotNull] GameObject go)
    {
	    return this.positionManager.RotationForNextItem(this, go);

    }
    
    public Vector3 GroundPosition([CanBeNull] GameObject item = null)
    {
        // Height comes from the position manager for the given item; x and y map to world x and z.
        return new Vector3(x, positionManager.GetHeightForObject(this, item), y);
    }

    public override string ToString()
    {
        return $"{x},{y}";
    }
 
    /// <summary>
    /// A null tile converts to Vector3.zero; otherwise the height is 0 and y goes to z.
    /// </summary>
    public static implicit operator Vector3([CanBeNull] in Tile t)
    {
        if (t == null) return Vector3.zero;
        
        return new Vector3(t.x, 0, t.y);
    }

    [NotNull]
    public string FarmTypeName
    {
        get
        {
            if (foundation != null && foundation.HasMeta())
            {
                // NewType is a comma list of "ground=result" pairs. Example:
                // "Grass=FarmA,Sand=FarmB" on a tile whose type is named Sand yields "FarmB".
                var newTypes = foundation.GetObjectType().foundationInfo?.NewType;
                if (!string.IsNullOrEmpty(newTypes))
                {
                    foreach (var foundationInfoNewTypeUnit in newTypes.Split(','))
                    {
                        var parts = foundationInfoNewTypeUnit.Split('=');
                        if (parts.Length == 2 && parts[0] == type.name)
                        {
                            return parts[1];
                        }
                    }
                    
                    // When no pair matches the ground name, the whole NewType string is returned
                    // unchanged.
                    return newTypes;
                }

            }

            return type.name;
        }
    }
}

public class TileClaim
{
    public ClaimCC claimCC;

    public int color { get; private set; }
    
    /// <summary>
    /// A null claim resets color to 0 and faction to Neutral.
    /// </summary>
    public void Set([CanBeNull] in ClaimCC _claim)
    {
        claimCC = _claim;
        color = claimCC == null ? 0 : claimCC.color;
        faction = claimCC == null ? Faction.Neutral : claimCC.faction;
    }

    /// <summary>
    /// Clears the claim through the other overload first; otherwise that call's Neutral default
    /// would overwrite the faction set afterwards.
    /// </summary>
    public void Set(in Faction _faction)
    {
        ClaimCC _claim = null;
        Set(in _claim);
        faction = _faction;
    }

    [CanBeNull]
    public static implicit operator ClaimCC([NotNull] TileClaim t)
    {
        return t.claimCC;
    }

    public Faction faction = Faction.Neutral;
}

public static class TileExt
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure] public static float Dist2([NotNull] this Tile tile, [NotNull] MonoBehaviour c)
    {
	    return c.Dist2(tile.x, tile.y);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure] public static float Dist2([NotNull] this Tile tile, [NotNull] Tile c)
    {
        // Squared distance in tile units; for tiles (1,2) and (4,6) it is 9 + 16 = 25.
        return (c.x - tile.x) * (c.x - tile.x) + (c.y - tile.y) * (c.y - tile.y);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure] public static float Dist2([NotNull] this Tile tile, float x, float y)
    {
       return (x - tile.x) * (x - tile.x) + (y - tile.y) * (y - tile.y);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure] public static bool IsTilled([NotNull] this Tile tile)
    {
        return tile.farmLand != null;
    }

    public static bool ContainsBuilding<T>([NotNull] this Tile t) where T : MetaWorldObjectController
    {
        return t.stuffOnTile.Any(go => go.HasComponent<T>());
    }
    
    /// <summary>
    /// Returns how many more items of this type fit. Example: StackCount 10, 3 items on the ground
    /// and 2 reserved gives 10 - (3 + 2) = 5. A different type already present or incoming gives 0.
    /// </summary>
    public static int EmptyStackSpots([NotNull] this Tile tile, [NotNull] ObjectType type)
    {
        var itemInfo = type.itemInfo;

        if (tile.SupportsStacking && itemInfo != null)
        {
            var typeOnGround = tile.itemsOnTile.NotNull().FirstOrDefault()?.GetObjectType() ?? tile.incomingObjectType;
        
            var maxItems = tile.SupportsHighStacking ? itemInfo.HighStackCountCalc : itemInfo.StackCount;

            if (typeOnGround == null)
                return maxItems;

            if (typeOnGround != type)
            {
                return 0;
            }

            return maxItems - (tile.itemsOnTile.Count() + tile.reservationCount); 
        }
        
        // Without stacking support a tile holds at most one item, so the answer is 1 when it is
        // empty and 0 otherwise.
        if (!tile.itemsOnTile.Any())
            return 1;

        return 0;
    }
	
	public static bool CanTakeOneMoreOf([NotNull] this Tile tile, [CanBeNull] ObjectType type, bool ignoreHarbourReservation = false)
    {
        if (tile.SupportsStacking)
        {
            var itemOnGround = tile.itemsOnTile.FirstOrDefault();
            
            // An item on the ground decides the type; if there is none, the announced incoming
            // type does; with neither, any type fits.
            ObjectType typeToCheck = 
                itemOnGround != null && itemOnGround.HasMeta() 
                    ? itemOnGround.GetObjectType()
                    : tile.incomingObjectType;
	        
            if (typeToCheck == null)
                return true;
            
            if (typeToCheck != type)
            {
                return false;
            }

            // Example: 4 items and 3 reservations, 2 of them from a harbour; when ignoring harbour
            // reservations this gives 5, which is below a StackCount of 6, so it returns true.
            int items = tile.itemsOnTile.NotNull().Count() + tile.reservationCount;
            
            if (ignoreHarbourReservation) 
                items -= tile.reservationCountHarbour;

            // Types without itemInfo stack at most one item.
            int maxItems = 1;
            if (typeToCheck.itemInfo != null)
            {
                maxItems = tile.SupportsHighStacking ? typeToCheck.itemInfo.HighStackCountCalc : typeToCheck.itemInfo.StackCount;
            }
            
            return items < maxItems;
        }
        else
        {
	        return tile.FreeOfItems();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsOnNavMesh([NotNull] this Tile t)
    {
        return t.type.Walkable && !t.hasMountain;
    }
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool Free([NotNull] this Tile tile)
    {
        return !tile.stuffOnTile.Any();
    }

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool FreeOfItems([NotNull] this Tile tile)
	{
		return !tile.itemsOnTile.Any();
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsFreeSolidUnreservedTile([NotNull] this Tile t)
    {
        // Also needs Available(), solid ground and no zone.
        return t.Available() && t.Free() && t.type.SolidGround && t.zone == null;
    }
    
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsWalkable([CanBeNull] this Tile t)
    {
	    return t != null && t.type.Walkable && !t.hasMountain;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsWanderable([CanBeNull] this Tile t)
    {
        // Stricter than IsWalkable: the ground must also be wanderable and the tile must hold no
        // stuff at all.
        return t != null && t.type.Walkable && t.type.Wanderable && !t.hasMountain && !t.stuffOnTile.Any();
    }
}
