/*
 * Mines one unit per Mine call. It picks a remaining item name, spawns that item on a drop tile,
 * hands it to the actor's carry component if an actor is given, and fires MiningTaskExecuted. When
 * the content runs out, or the object cannot be mined, CleanUp destroys the object and the
 * AttachToSoil objects on its tile and spawns its SpawnOnMine type. The return value is a
 * transport task toward the stockpile tile or the actor, or null.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Task = Actions.Task;

#endregion

[Bind(Bind.From.New, Bind.As.Single)]
public class MiningExecutor {
    [Inject] [NotNull] ObjectFactory objectFactory;
    [Inject] [NotNull] ObjectDestroyer objectDestroyer;
    [Inject] [NotNull] TransportJobFactory transportJobFactory;

    [Inject] [NotNull] ObjectTypeRepo objectTypeRepo;

    [Inject] [NotNull] UnlockChecker unlockChecker;

    [Inject] [NotNull] TileEnumerator tileEnumerator;

    [Inject] [NotNull] SignalBus signalBus;

    [CanBeNull]
    public Task Mine(
        [NotNull] GameObject gameObject,
        [CanBeNull] Task originaltask = null,
        [CanBeNull] ActorCC actor = null,
        [CanBeNull] Tile stockpiletile = null,
        [CanBeNull] Tile droptile = null,
        bool critical = false,
        bool registerType = true) {
        if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
        var mineableContent = gameObject.AccessMineableContent();
        // Empty content, or a plant that is not grown, goes straight to CleanUp below, which
        // destroys the object without yielding anything.
        if (mineableContent.Any() && CanMineFrom(gameObject))
        {
            var drop = MineOneUnit(gameObject, actor, mineableContent, droptile, critical, registerType);
            signalBus.Fire<Signal.MiningTaskExecuted>();
            // Read again because MineOneUnit removed the mined name.
            mineableContent = gameObject.AccessMineableContent();
            if (mineableContent.Count == 0) {
                CleanUp(gameObject);
            }

            if (drop != null) {
                // A stockpile tile takes priority and keeps the original task; hauling to the
                // actor passes no original task.
                if (stockpiletile != null) {
                    return transportJobFactory.Create(stockpiletile, drop, originaltask);
                }

                if (actor != null) {
                    return transportJobFactory.Create(actor, drop, null);
                }
            }
        }
        else {
            CleanUp(gameObject);
        }

        return null;
    }

    /// <summary>
    /// Only a PlantCC that is not grown blocks mining; every other object is mineable.
    /// </summary>
    static bool CanMineFrom([NotNull] GameObject gameObject) {
        if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));

        var pcc = gameObject.GetComponent<PlantCC>();
        if (pcc != null && !pcc.IsGrown) {
            return false;
        }

        return true;
    }

    void CleanUp([NotNull] GameObject gameObject) {
        if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
        var tile = TileManager.Get(gameObject);

        // Collects every object on the same tile whose type has AttachToSoil set; an object with
        // no tile skips this step.
        var decos = tile?.stuffOnTile.Where(s => s.GetObjectType().mineableInfo?.AttachToSoil ?? false)
            .ToList();
        if (decos != null)
            foreach (var deco in decos) {
                objectDestroyer.Destroy(deco);
            }

        if (gameObject.HasMeta()) {
            var meta = gameObject.Meta();
            if (!string.IsNullOrEmpty(meta.SpawnOnMine) && tile != null) {
                // Spawns on the tile with a random rotation of 0, 90, 180 or 270 degrees.
                objectFactory.Create(objectTypeRepo.Get(meta.SpawnOnMine), tile.x, tile.y, null, 0f,
                    Random.Range(0, 4) * 90 /*rotation*/);
            }
        }
        else {
            Debug.LogException(new Exception("No meta for " + gameObject.name));
        }

        objectDestroyer.Destroy(gameObject);
    }

    [NotNull]
    GameObject MineOneUnit([NotNull] GameObject gameObject, [CanBeNull] ActorCC actor, 
        [NotNull] List<string> typesLeft, [CanBeNull] Tile dropontile, bool critical, bool registerType) {
        if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
        if (typesLeft == null) throw new ArgumentNullException(nameof(typesLeft));
        // The drop tile falls back first to the nearest free tile, then to the object's own tile.
        dropontile = dropontile 
                     ?? tileEnumerator.NearestTileWhere(gameObject, TileExt.Free) 
                     ?? TileManager.Get(gameObject);

        if (dropontile == null || dropontile.Equals(null)) 
        {
            throw new NullReferenceException(nameof(dropontile));
        }


        // Both branches pick a random name from a shuffled list. Remove then deletes one
        // occurrence from typesLeft, so content holding "stone" twice needs two calls to empty.
        var typeStr = critical ? typesLeft.Shuffle().FirstOrDefault() : typesLeft.Shuffle().Pop();
        typesLeft.Remove(typeStr);
        var type = objectTypeRepo.Get(typeStr);
        var spawn = objectFactory.Create(type, dropontile);
        if (registerType) {
            unlockChecker.RegisterType(type, spawn);
        }

        // Equals(null) also catches an actor component that has been destroyed but is still
        // referenced.
        if (actor != null && !actor.Equals(null)) {
            var carryCc = actor.GetComponent<CarryCC>();

            // An actor without CarryCC makes mining throw after the item has already been spawned.
            if (carryCc == null) {
                throw new ArgumentNullException(nameof(carryCc));
            }
            carryCc.Pickup(spawn);
        }

        return spawn;
    }
}
