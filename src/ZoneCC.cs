/*
 * Base component for tile zones. AddTiles and RemoveTile keep the tiles list and each tile's zone
 * back-reference in step, set requireUpdate and schedule a fence rebuild for the next frame. They
 * also fire ZoneTilesChanged and recompute Split. The rebuild destroys all child objects and
 * places a fence on every tile edge that borders a tile outside the zone. Remove releases
 * logistics or pasture links, unlinks the tiles, unregisters the zone and destroys its GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public abstract class ZoneCC : MonoBehaviour, IWarningFlagTarget, INameOwner {
    [Inject] [NotNull] private SignalBus signalBus;
    [Inject] [NotNull] private DynamicObjectRepo dynamicObjectRepo;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private TileUtil tileUtil;
    [Inject] [NotNull] private Localization localization;
    [Inject] [NotNull] private LogisticsJobManager logisticsJobManager;
    [Inject] [NotNull] private ObjectPositionManager positionManager;
    [Inject] [NotNull] private NextFrameManager nextFrameManager;
    [Inject] [NotNull] private InjectionFastPath injectionFastPath;
    [Inject] [NotNull] private SimpleObjectCreator simpleObjectCreator;
    [Inject] [NotNull] [ItemNotNull] private List<PastureAnimalCC> pastureAnimals;
    /// <summary>
    /// True when the tiles form more than one 4-connected group; recomputed by CheckSplit.
    /// </summary>
    public bool Split;

    [NotNull, ItemNotNull] public readonly List<Tile> tiles = new();
    /// <summary>
    /// Dirty flag for fences; the deferred rebuild only runs while it is set, and the rebuild
    /// clears it.
    /// </summary>
    public bool requireUpdate = true;

    [NotNull] public ZoneInfo type; 

    [NotNull] [UsedImplicitly] public string givenname = "?";

    [NotNull]
    public abstract string FenceObjectName();

    public abstract (bool, string) Warning();
    public abstract bool TileValid(Tile t);

    public void Init([NotNull] ZoneInfo __type)
    {
        type = __type ?? throw new ArgumentNullException(nameof(__type));
    }

    public Vector3 WarningFlagPosition()
    {
        return GetCenter();
    }

    public string GetName()
    {
        return givenname;
    }

    public void UpdateName(string newName)
    {
        givenname = newName;
    }

    void Start()
    {
        gameObject.AddComponentNotNull<WarningFlagSpawnerCC>().Init(injectionFastPath, this);
        // A default name is built by swapping the class name inside the GameObject name for the
        // localized zone name plus a space, so PastureZoneCC3 becomes the localized name, a space
        // and 3.
        if (givenname == "?")
        {
            string zoneType = GetType().Name;
            givenname = gameObject.name.Replace(zoneType, GetLocalizedZoneName() + " ");
        }
    }

    [NotNull]
    public string GetLocalizedZoneName()
    {
        return localization.Get("Name." + GetType().Name);
    }

    public Vector3 GetCenter()
    {
        return GetCenter(false);
    }

    [CanBeNull]
    public Transform GetTransform()
    {
        return this != null ? transform : null;
    }

    public Vector3 GetCenter(bool OnGround)
    {
        // Averages tile coordinates, mapping tile y to world z: tiles (2,4) and (4,4) give (3,
        // 0.25, 4). With no tiles the result is the origin.
        Vector3 center = Vector3.zero;
        if (tiles.Count > 0)
        {
            center.x = 0;
            center.z = 0;
            foreach (Tile tile in tiles)
            {
                center.x += tile.x;
                center.z += tile.y;
            }

            center.x /= tiles.Count;
            center.z /= tiles.Count;
            center.y = OnGround ? 0f : 0.25f;
        }

        return center;
    }

    public void Remove()
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        if (this is StockpileZoneCC sz)
        {
            logisticsJobManager.ProcessDestruction(sz);
        }

        if (this is PastureZoneCC pz)
        {
            foreach (PastureAnimalCC p in pastureAnimals.Where(a => a != null && a.pasture == pz))
            {
                p.SetPasture(null);
            }
        }

        // Tiles stay in the list but lose their back-reference, so other zones can claim them.
        foreach (Tile t in tiles)
        {
            t.zone = null;
        }

        dynamicObjectRepo.Remove(this);
        signalBus.Fire(new Signal.ZoneRemoved {zone = this});
        Destroy(gameObject);
    }

    public virtual void RemoveTile([NotNull] Tile t)
    {
        if (t == null) throw new ArgumentNullException(nameof(t));
        t.zone = null;
        tiles.Remove(t);
        requireUpdate = true;
        // Losing the last tile removes the whole zone. The signal and split check still run
        // afterwards, and CheckSplit then sets Split to false.
        if (tiles.Count == 0)
        {
            Remove();
        }
        else
        {
            UpdateFences();
        }

        signalBus.Fire<Signal.ZoneTilesChanged>();
        CheckSplit();
    }

    public void AddTiles([NotNull] IEnumerable<Tile> addtiles, bool checkValid = true)
    {
        if (addtiles == null)
        {
            throw new ArgumentNullException(nameof(addtiles));
        }

        // The filter is lazy and reads tiles while AddTile grows it, so a tile listed twice in
        // addtiles is added only once.
        foreach (Tile t in addtiles.Where(t => !tiles.Contains(t) && (!checkValid || TileValid(t))))
        {
            AddTile(t);
        }

        UpdateFences();
        signalBus.Fire<Signal.ZoneTilesChanged>();
        CheckSplit();
    }

    protected virtual void AddTile([NotNull] Tile t)
    {
        tileUtil.Clear(t);
        tiles.Add(t);
        // The tile is first taken from any previous zone, whose RemoveTile clears t.zone and may
        // remove that zone entirely, and only then pointed at this zone.
        t.zone.Real()?.RemoveTile(t);
        t.zone = this;
        requireUpdate = true;
    }

    private void CheckSpawnFence([NotNull] Tile tile, int dx, int dy, int rot)
    {
        if (tile == null)
        {
            throw new ArgumentNullException(nameof(tile));
        }

        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        // A fence is placed on this tile, rotated by rot, when the neighbour in direction (dx, dy)
        // is outside the zone. It is parented to the zone so the next rebuild clears it.
        if (!tiles.Contains(TileManager.Get(gameObject, tile.x + dx, tile.y + dy)))
        {
            float height = positionManager.GetHeightForObject(tile);
            GameObject go = simpleObjectCreator.Create(objectTypeRepo.Get(FenceObjectName()), tile.x, tile.y, height,
                rot);
            if (go.transform == null)
            {
                throw new NullReferenceException("go.transform");
            }

            if (transform == null)
            {
                throw new NullReferenceException("transform");
            }

            go.transform.parent = transform;
        }
    }

    private void UpdateFences()
    {
        // Deferred to the next frame; if several registrations run, only the first rebuilds,
        // because it clears requireUpdate.
        nextFrameManager.Register(_UpdateFences);
    }

    private void _UpdateFences()
    {
        if (this != null && requireUpdate)
        {
            requireUpdate = false;
            gameObject.ClearChildren();
            foreach (Tile tile in tiles)
            {
                CheckSpawnFence(tile, -1, 0, 90);
                CheckSpawnFence(tile, 1, 0, -90);
                CheckSpawnFence(tile, 0, -1, 0);
                CheckSpawnFence(tile, 0, 1, 180);
            }
        }
    }

    public IEnumerable<Tile> GetTiles()
    {
        return tiles;
    }

    private void CheckSplit()
    {
        if (!tiles.Any())
        {
            Split = false;
            return;
        }

        // Flood fill from one tile: each round moves every remaining tile adjacent to a covered
        // tile into covered, until a round finds none. With tiles (0,0), (1,0) and (3,0), either
        // (3,0) or the pair stays unreached, so Split is true.
        List<Tile> remaining = tiles.ToList();
        List<Tile> covered = new()
        {
            remaining.Pop()
        };

        while (true)
        {
            List<Tile> newTiles = remaining
                .Where(t => t != null && covered.Any(c => c != null && TilesConnected(t, c))).ToList();
            if (!newTiles.Any())
            {
                break;
            }

            covered.AddRange(newTiles);
            remaining.RemoveAll(newTiles);
        }

        Split = remaining.Any();
    }

    private bool TilesConnected([NotNull] Tile a, [NotNull] Tile b)
    {
        // Only orthogonal neighbours one step apart count; diagonal tiles are not connected.
        return a.y == b.y && Mathf.Abs(a.x - b.x) <= 1.1f || a.x == b.x && Mathf.Abs(a.y - b.y) <= 1.1f;
    }
}
