/*
 * Zone where animals graze. Capacity comes from the tile count. Animals are found in the injected
 * list of pasture animals whose pasture field points back to this zone. The selected animal type's
 * yield is pushed into the output stockpiles' type filters. Warning reports the first problem that
 * blocks the pasture, and RemoveTile evicts animals when shrinking the zone drops capacity below
 * the number already assigned.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class PastureZoneCC : ZoneCC, IOutputStockpiles, IProductionStatus, IWarningFlagTarget
{
    [Inject, NotNull] public StockpileCollection outputStockpiles;
    [Inject, NotNull] private FarmBuildabilityChecker farmBuildabilityChecker;
    [Inject, NotNull] private FactionUtil factionUtil;
    [Inject, NotNull, ItemNotNull] private List<PastureAnimalCC> pastureAnimals;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [CanBeNull] public ObjectType animalType;
    private float TilesPerAnimal = 6;

    public override string FenceObjectName()
    {
        return "FencePasture";
    }

    public StockpileCollection OutputStockpiles => outputStockpiles;

    public override bool TileValid([NotNull] Tile t)
    {
        return farmBuildabilityChecker.TileValid(t, false);
    }

    /// <summary>
    /// One animal per six tiles, rounded down: 20 tiles hold 3 animals, and fewer than 6 tiles hold
    /// none.
    /// </summary>
    public int CapacityTotal => Mathf.FloorToInt(tiles.Count / TilesPerAnimal);
    public int CapacityUsed => AnimalsOnPasture.Count();

    [NotNull, ItemNotNull]
    private IEnumerable<PastureAnimalCC> AnimalsOnPasture =>
        pastureAnimals.Where(p => p != null && p.pasture == this);

    public bool CanAcceptMoreAnimals => CapacityUsed < CapacityTotal;

    [NotNull]
    public IEnumerable<ObjectType> GetPossibleAnimals()
    {
        // Only object types with pasture animal info are offered, sorted by localized name.
        return objectTypeRepo.All.Where(t => t.pastureAnimalInfo != null).OrderBy(t => t.localizedName);
    }

    public void PropagateToOutputs([CanBeNull] IGoodContainer stockpileZoneCc)
    {
        // Adds the current animal's yield type to each output stockpile's type filter; without an
        // animal or a yield nothing changes.
        if (animalType != null && animalType.pastureAnimalInfo != null &&
            !string.IsNullOrEmpty(animalType.pastureAnimalInfo.Yield))
        {
            foreach (IGoodContainer target in outputStockpiles.NotNull())
            {
                target.GetTypeFilter().AddType(objectTypeRepo.Get(animalType.pastureAnimalInfo.Yield));
            }
        }
    }

    /// <summary>
    /// Returns at most one type, the selected animal's yield.
    /// </summary>
    public IEnumerable<ObjectType> DeliveringTypes()
    {
        List<ObjectType> types = new();
        if (animalType != null && animalType.pastureAnimalInfo != null &&
            !string.IsNullOrEmpty(animalType.pastureAnimalInfo.Yield))
        {
            types.Add(objectTypeRepo.Get(animalType.pastureAnimalInfo.Yield));
        }

        return types.Distinct();
    }

    public Recipe CurrentRecipe()
    {
        return null;
    }

    public float CurrentCompletion()
    {
        return 0;
    }

    public override (bool, string) Warning()
    {
        // Checks run in priority order and only the first failing one is reported: too small, no
        // animal chosen, no output accepting the yield, split zone, no workers, otherwise idle.
        if (CapacityTotal == 0)
        {
            return (true, "Pasture.Status.TooSmall");
        }

        if (animalType == null)
        {
            return (true, "Pasture.Status.Paused");
        }

        string outputType = animalType.CINN<PastureAnimalInfo>().Yield;
        if (!string.IsNullOrEmpty(outputType))
        {
            if (outputStockpiles.NotNull().None(sp => sp?.GetTypeFilter().AcceptsType(objectTypeRepo.Get(outputType)) == true))
            {
                return (true, "Farm.Status.NoOutputForProduct");
            }
        }

        if (Split)
        {
            return (true, "Status.ZoneSplit");
        }

        if (NoPastureWorkers())
        {
            return (true, "Pasture.Status.NoPastureWorkers");
        }

        return (false, "Pasture.Status.Idle");
    }

    private bool NoPastureWorkers()
    {
        // True when no player actor both has the Pasture task priority enabled and can reach the
        // zone's first tile.
        return !factionUtil.All(Faction.Player).Any(ac =>
            ac != null
            && ac.workSystem.preference.GetTaskPriority("Pasture")
            && tiles.Any()
            && ac.CanAccess(tiles.FirstOrDefault().NN("tiles.FirstOrDefault()"))
        );
    }

    public void SetAnimal([CanBeNull] ObjectType objectType)
    {
        // Releases assigned animals that have metadata and a different type, then stores the new
        // type; a null type shows the pasture as paused in Warning.
        foreach (PastureAnimalCC pasture in pastureAnimals.Where(p => p != null && p.pasture == this))
        {
            if (pasture.gameObject.HasMeta() && pasture.objectType != objectType)
            {
                pasture.SetPasture(null);
            }
        }

        animalType = objectType;
    }

    public bool IsAnimalActive([CanBeNull] ObjectType objectType)
    {
        return animalType == objectType;
    }

    public override void RemoveTile(Tile t)
    {
        base.RemoveTile(t);

        int tries = 0;
        // Releases animals one at a time until usage fits capacity, stopping after 100 rounds so
        // the loop cannot spin forever if releasing does not lower the count.
        while (CapacityUsed > CapacityTotal && tries++ < 100)
        {
            PastureAnimalCC pasture = AnimalsOnPasture.First();
            if (pasture != null)
            {
                pasture.SetPasture(null);
            }
        }
    }
}
