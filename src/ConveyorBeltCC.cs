/*
 * Simulates a conveyor belt tile that carries items from connected input belts to output belts and
 * hands them to or takes them from the tile they sit on. Connections are rebuilt by scanning the
 * shared belts list: Targets finds downstream neighbours, and CheckConnections turns these into
 * ConveyorPartOut entries and turns belts that target this one into ConveyorPartIn entries. Each
 * Update loads one tile item onto a free output, advances every part, and then either releases one
 * moving item from the tile or registers one arrived item to it. Item positions on belts are saved
 * as parallel lists and restored in a deferred step, after the parts have been rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class ConveyorBeltCC : BuildingCC<ConveyorBeltInfo>, IDontTouchTransparencyOnBuild, IConveyorStatus, IWarningFlagTarget, IDeconstructable {
    /// <summary>
    /// Parts fed by upstream belts; together with outs they form the order used by serialization,
    /// ins first.
    /// </summary>
    [NotNull] [ItemNotNull] public readonly List<ConveyorPartIn> ins = new();

    [NotNull] [ItemNotNull] public readonly List<ConveyorPartOut> outs = new();

    /// <summary>
    /// Set by an upstream belt when it loads an item bound for this belt, and cleared on pickup or
    /// after loading a save, so each belt accepts one incoming load at a time.
    /// </summary>
    [NonSerialized]
    public bool reserved;

    /// <summary>
    /// Inserters that asked to take the next item from this belt; CanProvide uses them to keep
    /// wanted items on the tile.
    /// </summary>
    [NotNull] public readonly List<InserterCC> reservingInserters = new();
    [NotNull] public List<GameObject> hold = new();

    [NotNull] public Tile tile;

    [Inject] [NotNull] NextFrameManager nextFrameManager;
    [Inject] [NotNull] public LogisticsJobManager logisticsJobManager;
    [Inject] [NotNull] public ConveyorBeltDistVisualization distVisualization;
    [Inject] [NotNull] protected List<ConveyorBeltCC> belts;

    /// <summary>
    /// Item string and progress per part, index-aligned with the ins-then-outs order of parts.
    /// </summary>
    [SerializeField] List<string> _partObject;
    [SerializeField] List<float> _partProgress;

    [NotNull]
    [ItemNotNull]
    IEnumerable<AbstractConveyorPart> parts => ins.Concat<AbstractConveyorPart>(outs);

    /// <summary>
    /// Belts whose input height is below 0.5 use the low sub-tile and all others use the high one.
    /// </summary>
    [NotNull]
    public SubTile SubTile =>
        type.HeightIn < 0.5f
        ? tile.SubTileLow
        : tile.SubTileHigh;

    /// <summary>
    /// True when some reserving inserter would take the item: the item must carry meta, pass a
    /// filter inserter's type filter, and match that inserter's logistics job. A null item or an
    /// item without meta always gives false.
    /// </summary>
    public bool ReservingInserterWants([CanBeNull] GameObject item) {
        return reservingInserters.Any(i =>  {
            if (i == null || item == null || !item.HasMeta()) {
                return false;
            }

            if (i is FilterInserterCC filterInserter && !filterInserter.typeFilter.AcceptsItem(item)) {
                return false;
            }

            if (!i.MatchesLogisticsJob(item)) {
                return false;
            }

            return true;
        });
    }


    /// <summary>
    /// Fast-path injection; only the logistics job manager is checked for null, and it throws
    /// before that field is assigned.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        base.InjectFrom(injectionFastPath);

        nextFrameManager = injectionFastPath.nextFrameManager;
        distVisualization = injectionFastPath.distVisualization;
        belts = injectionFastPath.belts;

        if (injectionFastPath.logisticsJobManager == null) {
            throw new NullReferenceException("jobManager");
        }

        logisticsJobManager = injectionFastPath.logisticsJobManager;
    }

    void OnDestroy() {
        if (this != null && gameObject != null) {
            if (type.IsDistributor) {
                distVisualization.Clear();
            }

            if (type.CanRegisterToTile) {
                if (this != null && tile != null) {
                    tile.OnPickup -=
                        ProcessPickup;
                }

                // Items still on the belt are released and dropped onto the tile under this belt,
                // so destroying the belt does not leave them held.
                foreach (AbstractConveyorPart part in ins.Concat<AbstractConveyorPart>(outs)) {
                    if (part == null || part.objectOnBelt == null) {
                        continue;
                    }

                    this.Free(part.objectOnBelt);
                    gameObject.GetTile()?.ProcessDrop(part.objectOnBelt);
                }

                foreach (GameObject item in tile.itemsOnTile) {
                    this.Free(item);
                }
            }


            // ReSharper disable once SuspiciousTypeConversion.Global
            signalBus?.Fire(new Signal.ConveyorBeltBuilt {
                belt = this
            });
        }
    }

    /// <summary>
    /// Duplicates are ignored, so each inserter appears once.
    /// </summary>
    public void ReserveNextPickup([NotNull] InserterCC inserterCC) {
        if (!reservingInserters.Contains(inserterCC)) {
            reservingInserters.Add(inserterCC);
        }
    }

    public void UnreserveNextPickup() {
        // Iterates over a copy so that removing entries does not change the list being enumerated;
        // the result is an empty list.
        foreach (var item in reservingInserters.ToList()) {
            reservingInserters.Remove(item);
        }
    }

    [NotNull]
    public virtual IEnumerable<ConveyorBeltCC> Targets() {
        if (this == null) {
            yield break;
        }

        if (transform == null) {
            yield break;
        }

        if (gameObject == null) {
            yield break;
        }

        // A distributor feeds every matching belt on the four side tiles except the ones that
        // already feed it, so two belts never loop into each other. With HeightOut 0.5, a
        // neighbour with HeightIn 0.45 qualifies and one with 0.3 does not.
        if (type.IsDistributor) {
            Tile[] tiles = new Tile[4];
            tiles[0] = TileManager.Get(gameObject, Vector3.left);
            tiles[1] = TileManager.Get(gameObject, Vector3.right);
            tiles[2] = TileManager.Get(gameObject, Vector3.forward);
            tiles[3] = TileManager.Get(gameObject, Vector3.back);

            foreach (ConveyorBeltCC belt in belts) {
                if (belt == null) {
                    continue;
                }

                if (tiles.Contains(belt.tile)
                    && Math.Abs(belt.type.HeightIn - type.HeightOut) < 0.1f
                    && ins.All(i => i.previousBelt != belt)) {
                    yield return belt;
                }
            }

            yield break;
        }

        // A plain belt feeds only the tile one step along its rotated Direction.
        Vector3 direction = transform.rotation * type.Direction;
        Tile targetTile = TileManager.Get(gameObject, direction);

        foreach (ConveyorBeltCC belt in belts) {
            if (belt == null) {
                continue;
            }

            if (targetTile == belt.tile
                && Math.Abs(belt.type.HeightIn - type.HeightOut) < 0.1f) {
                yield return belt;
            }
        }

        yield break;
    }

    void CheckConnections() {
        if (this == null || gameObject == null) {
            return;
        }

        CheckInputConnections();
        CheckOutputConnections();

        if (type.IsDistributor) {
            distVisualization.Update(this);
        }
    }

    void CheckOutputConnections() {
        // Drops outputs whose belt is no longer a target, then adds one output for each new
        // target. Targets() is evaluated again for each output.
        var toRemove = outs.Where(o => !Targets().Contains(o.nextBelt)).ToList();
        outs.RemoveAll(toRemove);
        foreach (ConveyorBeltCC target in Targets()) {
            if (outs.Any(o => o.nextBelt == target)) {
                continue;
            }

            outs.Add(new ConveyorPartOut(target));
        }
    }

    void CheckInputConnections() {
        // Inputs come from any belt whose Targets include this one and whose output height
        // matches, checked from the upstream side.
        var toRemove = ins.Where(o => o.previousBelt == null || !o.previousBelt.Targets().Contains(this)).ToList();
        ins.RemoveAll(toRemove);
        foreach (ConveyorBeltCC belt in belts) {
            if (!belt.Targets().Contains(this) || Math.Abs(belt.type.HeightOut - type.HeightIn) >= 0.1f) {
                continue;
            }

            if (ins.Any(o => o.previousBelt == belt)) {
                continue;
            }

            ins.Add(new ConveyorPartIn(belt));
        }
    }

    public void Start() {
        // ReSharper disable once SuspiciousTypeConversion.Global
        signalBus.Fire(new Signal.ConveyorBeltBuilt {
            belt = this
        });

        // The tile must be cached before subscribing, because ProcessPickup and Update read it.
        tile = TileManager.GetNotNull(gameObject);
        tile.OnPickup += ProcessPickup;

        // The connection check is handed to nextFrameManager rather than run now, so belts placed
        // alongside this one can be included.
        nextFrameManager.Register(() => {
            TriggerConnectionCheck(belts, transform.SafePosition());
        });
    }

    void TriggerConnectionCheck([NotNull] IEnumerable<ConveyorBeltCC> _belts, Vector3 v) {
        // Refreshes every belt whose Dist2 to v is below 2 * 2 = 4, so neighbours rebuild their
        // links to this belt as well.
        foreach (ConveyorBeltCC belt in _belts.Where(b => b != null && b.Dist2(v) < 2 * 2)) {
            belt.CheckConnections();
        }
    }

    /// <summary>
    /// True when an item on an input should be offered on the tile. This happens if an inserter
    /// wants it, if there are no outputs, if the tile of a next belt already holds items, or if no
    /// output can move. Example: one input holds an item and the only output's next tile carries an
    /// item, so the result is true.
    /// </summary>
    public bool CanProvide() {
        if (this == null) {
            return false;
        }

        foreach (ConveyorPartIn partIn in ins) {
            if (partIn.objectOnBelt == null) {
                continue;
            }

            if (ReservingInserterWants(partIn.objectOnBelt)) {
                return true;
            }

            if (!outs.Any()) {
                return true;
            }

            foreach (ConveyorPartOut partOut in outs) {
                ConveyorBeltCC outsNextBelt = partOut.nextBelt;
                if (outsNextBelt == null) {
                    continue;
                }

                if (partIn.objectOnBelt == null) {
                    continue;
                }

                if (TileManager.GetNotNull(outsNextBelt).itemsOnTile.Count() > 0 || ReservingInserterWants(partIn.objectOnBelt)) {
                    return true;
                }
            }

            if (outs.None(o => o != null && o.CanMove(this))) {
                return true;
            }
        }

        return false;
    }

    void DoTransport() {
        foreach (AbstractConveyorPart p in parts) {
            p.DoTransport(this);
        }
    }

    /// <summary>
    /// Order matters: loading first lets an item taken this frame be transported at once. Releasing
    /// one item from the tile ends the frame before any registration.
    /// </summary>
    void Update() {
        if (type.CanRegisterToTile) {
            TryLoadItemFromTile();
        }

        DoTransport();

        if (!type.CanRegisterToTile) {
            return;
        }

        foreach (ConveyorPartOut partOut in outs) {
            if (partOut.objectOnBelt != null && partOut.CanMove(this)) {
                // move item to next conv if possible.
                UnregisterItemOnCurrentTile(partOut);
                return;
            }
        }

        // An item is put on the tile only when it may be provided, and this belt's own tile
        // reservation is released afterwards.
        if (CanProvide()) {
            RegisterItemToCurrentTile();

            if (tile.ReservedBy() == this) {
                this.Free(tile);
            }
        }
    }

    void OnDisable() {
        foreach (AbstractConveyorPart part in parts) {
            GameObject item = part.objectOnBelt;
            if (item == null) {
                continue;
            }

            if (part.objectRegisteredToTile) {
                continue;
            }

            item.GetTile()?.ProcessDrop(item, null, true);
            this.Free(item);
        }


        // Belts and position are copied into locals now, because the deferred callback runs after
        // this component is disabled.
        var _belts = belts;
        var _pos = transform.SafePosition();
        nextFrameManager.Register(() => TriggerConnectionCheck(_belts, _pos));
    }

    /// <summary>
    /// Loads at most one tile item per call, onto the first empty output that could pass it on. The
    /// next belt and items already riding on an input are skipped. The item is lifted to the mean
    /// belt height plus 1/6: with HeightIn 0 and HeightOut 0.5 it sits 0.25 + 0.1667 ≈ 0.417 above
    /// the tile.
    /// </summary>
    public void TryLoadItemFromTile() {
        foreach (ConveyorPartOut partOut in outs) {
            if (partOut.objectOnBelt != null) {
                continue;
            }

            if (!partOut.CouldMoveAnItemToNextBelt()) {
                continue;
            }

            GameObject item = tile.itemsOnTile.FirstOrDefault();

            var nextBelt = partOut.nextBelt.NN("outnextbelt");
            if (item != null && !nextBelt.reserved
                             && ins.None(i => i.objectOnBelt == item)) {
                nextBelt.reserved = true;
                partOut.objectRegisteredToTile = true;

                var itemTransform = item.transform.NN("item.transform");
                Tile oldtile = this.GetTile();
                itemTransform.position = (Vector3)oldtile + ((type.HeightIn + type.HeightOut) / 2f + 1f / 6f) * Vector3.up;
                partOut.Load(this, item);
                return;
            }
        }
    }

    /// <summary>
    /// The item leaves the tile's registry and is reserved on this belt's sub-tile while it moves
    /// to the next belt.
    /// </summary>
    void UnregisterItemOnCurrentTile([NotNull] AbstractConveyorPart partout) {
        if (partout.objectOnBelt != null && partout.objectRegisteredToTile && partout.objectOnBelt.Available()) {
            // moving to next conveyor. always possible.
            tile.Unregister(partout.objectOnBelt);
            partout.objectRegisteredToTile = false;
            this.Reserve(partout.objectOnBelt, SubTile);
        }
    }

    /// <summary>
    /// Registers only the first arrived, unregistered input item per call, and reserves it for
    /// conveyors and inserters only.
    /// </summary>
    void RegisterItemToCurrentTile() {
        foreach (ConveyorPartIn partIn in ins) {
            if (partIn.objectOnBelt != null && !partIn.objectRegisteredToTile) {
                TileManager.Get(partIn.objectOnBelt)?.Register(partIn.objectOnBelt);
                partIn.objectRegisteredToTile = true;

                this.Free(partIn.objectOnBelt);
                ExtGameObjectReservation.Reserve(ReservedResources.OnlyForConveyorsAndInserters, partIn.objectOnBelt);
                break;
            }
        }
    }

    /// <summary>
    /// Called by the tile when an item is taken. Any part carrying it is emptied, and both this
    /// belt's and the next belt's reserved flags are cleared so new loads can start.
    /// </summary>
    void ProcessPickup([NotNull] GameObject go) {
        hold.SafeRemove(go);
        foreach (AbstractConveyorPart i in parts.Where(cp => cp.objectOnBelt == go)) {
            i.objectOnBelt = null;
            reserved = false;
            if (i is ConveyorPartOut o && o.nextBelt != null) {
                o.nextBelt.reserved = false;
            }
        }
    }

    /// <summary>
    /// Only distributors can warn, when a distributor sits directly upstream or downstream of them.
    /// </summary>
    public override (bool, string) Warning() {
        if (type.IsDistributor) {
            if (ins.Any(i => i != null && i.previousBelt != null && i.previousBelt.type.IsDistributor)) {
                return (true, "Conveyor.Status.AdjacentDistributors");
            }

            if (outs.Any(i => i != null && i.nextBelt != null && i.nextBelt.type.IsDistributor)) {
                return (true, "Conveyor.Status.AdjacentDistributors");
            }
        }

        return (false, "Conveyor.Status.Operational");
    }

    /// <summary>
    /// One string and one progress value are written per part, in parts order, so DeserializeParts
    /// can match them by index.
    /// </summary>
    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        _partProgress = new List<float>();
        _partObject = new List<string>();
        string s = "";

        foreach (AbstractConveyorPart part in parts) {
            s = "";
            part.objectOnBelt.GameObjectToString(ref s);
            _partObject.Add(s);
            _partProgress.Add(part.transportProgress);
        }
    }

    public override void OnAfterDeserialize() {
        base.OnAfterDeserialize();

        if (this == null) {
            throw new NullReferenceException("this");
        }

        if (gameObject == null) {
            throw new NullReferenceException(nameof(gameObject));
        }

        tile = TileManager.GetNotNull(gameObject);
    }

    public override void OnDelayedDeserialize() {
        // Nested registration: DeserializeParts is registered only when the outer callback runs,
        // one round later than a direct registration, so parts rebuilt by earlier callbacks are in
        // place first.
        nextFrameManager.Register(() => nextFrameManager.Register(DeserializeParts));
    }

    void DeserializeParts() {
        if (_partObject != null && _partProgress != null) {
            // If the rebuilt part count differs from the saved one, no items are restored, because
            // the indices would no longer line up.
            if (parts.Count() != _partObject.Count) {
                Debug.LogWarning($"parts.Count() {parts.Count()}!= _partObject.Count {_partObject.Count}");
            }
            else {
                int i = 0;
                foreach (AbstractConveyorPart part in parts) {
                    GameObject itemFromString = null;
                    _partObject[i].StringToGameObject(ref itemFromString);
                    part.objectOnBelt = itemFromString;
                    part.transportProgress = _partProgress[i];
                    i++;

                    if (part.objectOnBelt != null) {
                        this.Reserve(SubTile);
                    }

                    if (part.objectOnBelt != null && !part.objectRegisteredToTile) {
                        this.ReserveSafe(part.objectOnBelt);
                    }
                }
            }
        }

        // Reservations do not survive a load, so they are reset even when parts were not restored.
        reserved = false;
        reservingInserters.Clear();
    }
}
