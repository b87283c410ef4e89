/*
 * Runs a garbage dump's crane. A job picks the highest waiting item, replaces it with a fresh
 * garbage object at the same pose, and carries it to a storage tile that accepts garbage. Each
 * garbage object gets an expiry time on the day-night clock, and a once-per-second check destroys
 * at most one expired object. Expiry entries are saved as parallel name and time lists and
 * restored after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Documentation("Garbage dump behavior.", DocumentationAttribute.EInfoType.Building)]
public class GarbageDumpInfo : PickerInfo {
    public override Type InstantiationType => typeof(GarbageDumpCC);

    [Documentation("Type of garbage.", DocumentationAttribute.EInfoType.Unspecified)]
    public string GarbageType = "Garbage";

    /// <summary>
    /// This is converted to day-night clock units in GenerateEntryJob.
    /// </summary>
    [Documentation("Time in seconds until a piece of garbage decomposes.", DocumentationAttribute.EInfoType.Unspecified)]
    public float DecompositionTime = 60.0f;
}

[Serializable]
public class GarbageDumpCC : PickerCC<GarbageDumpInfo> {
    private ObjectType garbageType;
    [NotNull] private ObjectFactory? objectFactory;
    [NotNull] private ObjectTypeRepo? objectTypeRepo;
    [NotNull] public DayNight? dayNight;
    /// <summary>
    /// Maps each garbage object created here to the dayNight.time after which it is destroyed.
    /// </summary>
    [NotNull] private Dictionary<GameObject, float> decompositionTimes = new Dictionary<GameObject, float>();

    [CanBeNull]
    protected override Depot.AbstractCraneJob? CreateJob() => GenerateEntryJob();

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        base.InjectFrom(injectionFastPath);
        objectFactory = injectionFastPath.objectFactory;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        dayNight = injectionFastPath.dayNight;
        injectionFastPath.everySecondManager.Register(CheckDecomposition, gameObject, "Decomposition");
    }

    private void CheckDecomposition() {
        // can be deleted before the routine is executed
        if (this != null) {
            // check for decomposition
            var firstOrDefault = decompositionTimes.FirstOrDefault();
            // Only one entry is examined per tick. An empty dictionary gives a default pair with a
            // null key, which this check skips.
            if (firstOrDefault.Key != null && firstOrDefault.Value < dayNight.time) {
                // key should not be deleted
                objectDestroyer.Destroy(firstOrDefault.Key);
                if (firstOrDefault.Key == null) {
                    throw new NullReferenceException("e.Key");
                }

                decompositionTimes.Remove(firstOrDefault.Key);
            }
        }
    }

    private void Start() {
        if (type.GarbageType == null) {
            throw new NullReferenceException("type.GarbageType");
        }

        // Resolves the configured name once into the type used both for tile lookup and for
        // created objects.
        garbageType = objectTypeRepo.Get(type.GarbageType!)!;
    }

    protected override Depot.DepotCraneTransportJob GenerateEntryJob() {
        if (crane == null) {
            return null;
        }

        foreach (GameObject? garbageItem in ItemsWaitingForEntry()
            .Where(i => i != null && i.transform != null)
            .OrderByDescending(i => i.transform.position.y)) {
            GameObject? item = garbageItem;
            if (item == null) {
                continue;
            }

            Tile? tileToBringTo = storage.AvailableTiles(garbageType).FirstOrDefault();
            if (!item.Available()) {
                // A reserved item is released before it is destroyed and replaced.
                ReservedResources._Free(item);
            }

            if (crane == null) {
                return null;
            }

            if (tileToBringTo != null) {
                var oldPos = item.transform.position;
                var oldRot = item.transform.rotation;
                // Only when a tile is free is the waiting item swapped for a new garbage object.
                // Otherwise the loop moves on to the next item.
                objectDestroyer.Destroy(item);
                item = objectFactory.Create(garbageType, oldPos.x, oldPos.z);
                item.transform.SetPositionAndRotation(oldPos, oldRot);

                // Adds DecompositionTime / cyclelength to the current clock. For example, 60
                // seconds with a cycle length of 600 adds 0.1.
                float putTime = dayNight.time + type.DecompositionTime / dayNight.cyclelength;
                decompositionTimes.Add(item, putTime);

                var rotation = tileToBringTo.GetRotationForNextItem(item);
                // Returns a job for the first item that can be placed, so each call moves at most
                // one item.
                return new Depot.DepotCraneTransportJob(crane, item, tileToBringTo, null, null, rotation);
            }
        }

        return null;
    }

    public List<string>? _decomposeItems;
    public List<float>? _decomposeTimes;

    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        // Keys and values come from the same dictionary in the same enumeration order, so index i
        // in both lists describes one entry.
        SerializationUtil.GameObjectListToString(decompositionTimes.Keys, ref _decomposeItems);
        _decomposeTimes = decompositionTimes.Values.ToList();
    }

    public override void OnDelayedDeserialize() {
        base.OnDelayedDeserialize();
        if (_decomposeItems != null && _decomposeTimes != null) {
            // Pairs are restored by index. A name that resolves to no object throws, which stops
            // restoring the remaining pairs.
            for (int i = 0; i < _decomposeItems.Count; i++) {
                GameObject? obj = null;
                SerializationUtil.StringToGameObject(_decomposeItems[i], ref obj);
                if (obj == null) {
                    throw new NullReferenceException("_item");
                }

                decompositionTimes.Add(obj, _decomposeTimes[i]);
            }
        }
    }
}
