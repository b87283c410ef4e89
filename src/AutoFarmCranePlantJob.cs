/*
 * A crane job that creates a plant object at the seed tile, loads it onto the crane, carries it to
 * the target tile and drops it there. The plant's rotation is chosen when the job begins and
 * applied again after the drop. For saving, the plant type is stored by name, the seed tile as a
 * position and the plant as a string. The plant object itself is restored later through delayed
 * deserialization.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class AutoFarmCranePlantJob : Depot.AbstractCraneJob {
    [Inject, NotNull] private ObjectFactory objectFactory;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    private ObjectType plantType;
    public Tile seedTile;
    private GameObject plant;
    private float rot;
    [SerializeField] private string _plantType;
    [SerializeField] private string _plant;
    [SerializeField] private Vector3 _seedTile;
    public AutoFarmCranePlantJob(
        [NotNull] DepotCrane crane,
        [NotNull] Tile seedTile,
        [NotNull] Tile targetTile,
        [NotNull] ObjectType plantType,
        [NotNull] ObjectFactory objectFactory,
        [NotNull] ObjectTypeRepo objectTypeRepo
    ) : base(crane, targetTile, endbias: 0.25f) {
        if (seedTile == null) {
            throw new ArgumentNullException(nameof(seedTile));
        }

        if (plantType == null) {
            throw new ArgumentNullException(nameof(plantType));
        }

        this.plantType = plantType;
        this.seedTile = seedTile;
        this.objectFactory = objectFactory;
        this.objectTypeRepo = objectTypeRepo;
    }
    public override Vector3 GetTarget() {
        if (seedTile == null) {
            throw new NullReferenceException(nameof(seedTile));
        }

        if (targetTile == null) {
            throw new NullReferenceException(nameof(targetTile));
        }

        // In the default crane state the crane heads to the seed tile, and in any other state to
        // the target tile. Tiles convert to Vector3 here.
        return craneState != default(CraneState) ? targetTile : seedTile;
    }
    protected override void OnBegin() {
        if (objectFactory == null) {
            this.Inject();
        }

        if (objectFactory == null) {
            throw new NullReferenceException(nameof(objectFactory));
        }

        if (seedTile == null) {
            throw new NullReferenceException(nameof(seedTile));
        }

        if (crane == null) {
            throw new NullReferenceException(nameof(crane));
        }

        if (plantType == null) {
            throw new NullReferenceException(nameof(plantType));
        }

        if (plantType.plantInfo != null && plantType.plantInfo.RandomOrientation) {
            // Range with int bounds excludes 4, so rot is 0, 90, 180 or 270. Otherwise rot keeps
            // its previous value, which is 0 for a new job.
            rot = UnityEngine.Random.Range(0, 4) * 90;
        }

        plant = objectFactory.Create(plantType, seedTile);
        if (plant.transform != null) {
            plant.transform.rotation = Quaternion.Euler(0f, rot, 0f);
        }

        if (plant == null) {
            throw new NullReferenceException(nameof(plant));
        }

        // Load reads the plant's parent, so a plant created without one is logged and not loaded.
        crane.Load(plant);
    }
    protected override void OnEnd() {
        crane.DropOff(targetTile);
        if (plant != null && plant.transform != null) {
            plant.transform.rotation = Quaternion.Euler(0f, rot, 0f);
        }
    }
    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        _plantType = plantType?.name;
        _plant = plant.Serialize();
        _seedTile = seedTile;
    }
    public override void OnAfterDeserialize() {
        base.OnAfterDeserialize();
        // Injection comes first because the type lookup below needs objectTypeRepo.
        this.Inject();
        // The plant string is resolved later, through the scheduled callback, not during this
        // call.
        DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);
        if (!string.IsNullOrEmpty(_plantType)) {
            plantType = objectTypeRepo.Get(_plantType);
        }

        seedTile = _seedTile.Deserialize();
        if (seedTile == null) {
            throw new NullReferenceException(nameof(seedTile));
        }
    }
    private void OnDelayedDeserialize() {
        if (!string.IsNullOrEmpty(_plant)) {
            plant = _plant.Deserialize();
        }
    }
}
