/*
 * Configures and runs an automated farm or grove that works through a depot crane. On each job
 * request an enabled farm first moves a stored item onto the empty exit tile. Otherwise it plants
 * the selected type from the seed tile onto a free tile, and failing that it harvests a grown
 * plant. The first three storage tiles serve as the seed, water and exit tiles and are never
 * planted. The selected type is set through the product-selection methods and saved by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Documentation("Adds the behavior of an automated farm.", DocumentationAttribute.EInfoType.Building)]
public class AutoFarmInfo : PickerInfo {
    /// <summary>
    /// When true, the farm offers trees and plants them only at even offsets from the building.
    /// When false, it offers crops.
    /// </summary>
    [Documentation("0 for farm, 1 for grove", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Grove;
    [Documentation("Grow everything regardless of ground.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool GrowEverything;
    public override Type InstantiationType => typeof(AutoFarmCC);
}

[Serializable]
public class AutoFarmCC : PickerCC<AutoFarmInfo>, IProductionStatus, IWarningFlagTarget, IFarmProductionSelection, IDisableableBuilding {
    [CanBeNull] public ObjectType plantType;
    [NotNull] private Tile seedTile;
    [NotNull] private Tile waterTile;
    [NotNull] public Tile exitTile;
    [NotNull] private ObjectTypeRepo objectTypeRepo;
    [NotNull] private ObjectFactory objectFactory;
    [NotNull] private MiningExecutor miningExecutor;
    public bool BuildingEnabled = true;
    public override bool CanUseConveyorLogisticsMode() => false;
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        base.InjectFrom(injectionFastPath);
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        objectFactory = injectionFastPath.objectFactory;
        miningExecutor = injectionFastPath.miningExecutor ?? throw new NullReferenceException(nameof(miningExecutor));
    }
    public void ToggleBuildingEnabled() => BuildingEnabled = !BuildingEnabled;
    public bool IsBuildingEnabled() => BuildingEnabled;
    /// <summary>
    /// Raises the warning flag, with the paused status, only when no plant type is selected.
    /// </summary>
    public override (bool, string) Warning() =>
        plantType != null
            ? (false, "Farm.Status.Idle")
            : (true, "Farm.Status.Paused");
    public Recipe CurrentRecipe() => null;
    public float CurrentCompletion() => 0f;
    public override void OnLateInitStorage(DepotStorage depotStorage) {
        base.OnLateInitStorage(depotStorage);
        // Requires storage to hold at least three tiles, and relies on them being in this order.
        seedTile = depotStorage.allTiles[0];
        waterTile = depotStorage.allTiles[1];
        exitTile = depotStorage.allTiles[2];
    }
    [CanBeNull]
    protected override Depot.AbstractCraneJob CreateJob() {
        if (!BuildingEnabled) {
            return null;
        }

        // The null-coalescing chain sets the priority: freeing the exit tile comes before
        // planting, and planting comes before harvesting.
        return GenerateExitJob() ?? GeneratePlantJob() ?? GenerateHarvestJob();
    }
    protected override Depot.DepotCraneTransportJob GenerateExitJob(float startbias = 0, float endbias = 0) {
        // Hands the first available stored element to the exit tile, but only while nothing lies
        // on that tile. It returns null when nothing is stored.
        if (exitTile != null && !exitTile.itemsOnTile.Any()) {
            //verify space
            foreach (var e in storage.StoredItems().AvailableElements()) {
                return new Depot.DepotCraneTransportJob(
                    crane ?? throw new NullReferenceException(nameof(crane)),
                    e,
                    exitTile
                );
            }
        }

        return null;
    }
    [CanBeNull]
    private Depot.AbstractCraneJob GeneratePlantJob() {
        if (plantType == null) {
            return null;
        }

        // Takes the first tile available for the plant type that passes CanPlantOnTile, or null
        // when none does.
        var t = storage.AvailableTiles(plantType).FirstOrDefault(CanPlantOnTile);
        if (t != null) {
            return new AutoFarmCranePlantJob(
                crane ?? throw new NullReferenceException(nameof(crane)),
                seedTile,
                t,
                plantType ?? throw new NullReferenceException(nameof(plantType)),
                objectFactory,
                objectTypeRepo
            );
        }

        return null;
    }
    private bool CanPlantOnTile([NotNull] Tile t) =>
        t != seedTile
        && t != waterTile
        && t != exitTile
        && !t.plant //busy?
        && CanPlantTypeOnTile(t - (Vector3)ExtGameObject.GetTile(this)); //distance
    /// <summary>
    /// Each offset axis is rounded before the check. For example, (2,0,-4) passes, while (1,0,2)
    /// and (-1,0,0) fail, because -1 % 2 is -1.
    /// </summary>
    private bool CanPlantTypeOnTile(Vector3 vector3) => !type.Grove || (Mathf.RoundToInt(vector3.x) % 2 == 0 && Mathf.RoundToInt(vector3.z) % 2 == 0);
    /// <summary>
    /// Yields one entry per storage tile, with null for each tile that has no plant.
    /// </summary>
    [NotNull] private IEnumerable<PlantCC> AllPlants => storage.allTiles.Select(t => t.plant);
    [CanBeNull]
    private Depot.AbstractCraneJob GenerateHarvestJob() {
        foreach (var p in AllPlants.Where(p => p != null && p.IsGrown)) {
            if (crane == null) {
                throw new NullReferenceException(nameof(crane));
            }

            // A grown plant whose tile can't be found is skipped, and the next one is tried.
            var t = TileManager.Get(p);
            if (t != null) {
                return new AutoFarmCraneHarvestJob(
                    crane,
                    p,
                    t,
                    miningExecutor
                );
            }
        }

        return null;
    }
    /// <summary>
    /// A type qualifies when it can grow on the storage tiles or GrowEverything is set. Its
    /// OnlyGrowIn must also be empty or match this building type's name, ignoring case.
    /// </summary>
    public IEnumerable<ObjectType> GetPossibleProducts() {
        if (type.Grove) {
            return objectTypeRepo
                .All
                .Where(
                        t =>
                            t.plantInfo?.IsTree == true
                            && (t.plantInfo.CanGrowHere(storage.allTiles) || type.GrowEverything)
                            && (string.IsNullOrEmpty(t.plantInfo.OnlyGrowIn) || t.plantInfo.OnlyGrowIn.ToLower() == type.name.ToLower())
                    );
        }

        return objectTypeRepo
            .All
            .Where(
                    t =>
                        t.plantInfo?.IsCrop == true
                        && (t.plantInfo.CanGrowHere(storage.allTiles) || type.GrowEverything)
                        && (string.IsNullOrEmpty(t.plantInfo.OnlyGrowIn) || t.plantInfo.OnlyGrowIn.ToLower() == type.name.ToLower())
                );
    }
    public bool IsProductActive([CanBeNull] ObjectType o) => plantType == o;
    public bool IsProductBuildable([CanBeNull] ObjectType o) => true;
    /// <summary>
    /// Sets the selection rather than flipping it, so choosing the active product again keeps it,
    /// and passing null stops planting.
    /// </summary>
    public void ToggleProduct([CanBeNull] ObjectType p) => plantType = p;
    [SerializeField] private string _plantType;
    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        _plantType = plantType?.name;
    }
    public override void OnAfterDeserialize() {
        base.OnAfterDeserialize();
        // An empty saved name leaves the current selection unchanged.
        if (!string.IsNullOrEmpty(_plantType)) {
            plantType = objectTypeRepo.Get(_plantType);
        }
    }
}
