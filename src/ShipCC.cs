/*
 * Defines the player ship building and its component, which holds a CargoHold of goods and hands
 * them out one unit at a time. Injection assigns the factories and then calls Init. Init publishes
 * the component as the static instance and, for a ship not yet initialized, fills the hold either
 * from the map's cargo overrides through production targets or from globalInfo.GetCargo.
 * TryUnloadCargo turns one unit into an item carried by the actor and returns a transport job for
 * it. The hold and the stockpiles are persisted as JSON strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;
using Signal;

[Documentation("Player ship.", DocumentationAttribute.EInfoType.Vehicle)]
public class ShipInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(ShipCC);
}

[Serializable]
public class ShipCC : BuildingCC<ShipInfo>, IOutputStockpiles
{
    /// <summary>
    /// Set to the latest ship on Init and on deserialization.
    /// </summary>
    [CanBeNull]
    public static ShipCC instance;

    [NonSerialized]
    [NotNull]
    public CargoHold cargoHold;

    [NotNull] private ObjectFactory objectFactory;
    [NotNull] private TransportJobFactory transportJobFactory;
    [CanBeNull] private MapInfo mapInfo;
    [CanBeNull] private ProductionTargetCalculator productionTargetCalculator;

    /// <summary>
    /// Saved with the ship, so Init fills the hold only while this flag is false.
    /// </summary>
    [SerializeField] private bool initialized;
    public bool anythingUnloaded;
    [NotNull] public StockpileCollection outputStockpiles;
    [SerializeField] private string _cargoHold;
    [SerializeField] private string _outputstockpiles;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        objectFactory = injectionFastPath.objectFactory;
        objectDestroyer = injectionFastPath.objectDestroyer;
        transportJobFactory = injectionFastPath.transportJobFactory ??
                              throw new NullReferenceException("injectionFastPath.transportJobFactory");
        mapInfo = injectionFastPath.mapInfo;
        productionTargetCalculator = injectionFastPath.productionTargetCalculator;
        if (outputStockpiles == null)
            outputStockpiles = new StockpileCollection();
        // Init runs last because it reads mapInfo and productionTargetCalculator, which are
        // assigned above.
        Init(injectionFastPath.globalInfo, injectionFastPath.diContainer);
    }

    [CanBeNull]
    public override GameObject DeconstuctableObject() => default;

    public StockpileCollection OutputStockpiles => outputStockpiles;
    public void PropagateToOutputs([CanBeNull] IGoodContainer stockpileZoneCc)
    {
    }

    /// <summary>
    /// Types currently reported as loaded in the hold.
    /// </summary>
    public IEnumerable<ObjectType> DeliveringTypes() => cargoHold.GetLoadedTypes().Select(t => t.type);
    public Transform GetTransform() => this != null ? transform : null;

    private void Init([NotNull] GlobalInfo globalInfo, [NotNull] DiContainer diContainer)
    {
        instance = this;
        if (!initialized)
        {
            cargoHold = diContainer.Instantiate<CargoHold>();
            // Overrides are used only when the map has one and both services are present. Each
            // target adds target.Value units, so a value of 3 adds three units of that type.
            if (mapInfo != null && productionTargetCalculator != null && mapInfo.CI<OverrideCargoInfo>() != null)
            {
                foreach (var mapInfoOverrideCargo in mapInfo.CIs<OverrideCargoInfo>())
                    foreach (var target in productionTargetCalculator.GetTargetsForTier(
                        mapInfoOverrideCargo.Tier,
                        mapInfoOverrideCargo.Progress))
                        for (int i = 0; i < target.Value; i++)
                            cargoHold.Get(target.Key.NN("target.Key")).AddUnit();
            }
            else

                foreach (var objectType in globalInfo.GetCargo().Where(e => e != null))
                {
                    if (objectType != null)
                        cargoHold.Get(objectType).AddUnit();
                }

            signalBus.Fire<ShipCargoChanged>();
            initialized = true;
        }
    }

    /// <summary>
    /// Consumes one unit of otype from the hold, creates the item at this ship, puts it in the
    /// actor's CarryCC and returns a transport job towards unloadTile. Returns null when the hold
    /// refuses the unload.
    /// </summary>
    [CanBeNull]
    public Actions.Task TryUnloadCargo([NotNull] ActorCC actor, [NotNull] ObjectType otype, [CanBeNull] Tile unloadTile,
        [CanBeNull] Actions.Task task)
    {
        if (actor == null || actor.Equals(null)) throw new NullReferenceException(nameof(actor));
        if (otype == null || otype.Equals(null)) throw new NullReferenceException("type");
        if (cargoHold.Get(otype).TryExecuteUnload())
        {
            if (this == null) throw new NullReferenceException("this");
            if (gameObject == null) throw new NullReferenceException("gameObject");

            var newItem = objectFactory.Create(otype, gameObject);
            CarryCC carryCc = actor.GetComponent<CarryCC>();
            if (carryCc == null) throw new ArgumentNullException(nameof(carryCc));
            carryCc.Pickup(newItem);
            anythingUnloaded = true;
            return transportJobFactory.Create(actor, newItem, unloadTile, task);
        }

        return null;
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();

        _cargoHold = JsonUtility.ToJson(cargoHold);
        _outputstockpiles = JsonUtility.ToJson(outputStockpiles);
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        instance = this;
        // A null or empty saved string leaves the current hold or stockpiles in place.
        if (!string.IsNullOrEmpty(_cargoHold))
            cargoHold = JsonUtility.FromJson<CargoHold>(_cargoHold).NN("cargohold");
        if (!string.IsNullOrEmpty(_outputstockpiles))
            outputStockpiles = JsonUtility.FromJson<StockpileCollection>(_outputstockpiles).NN("outputstockpiles");
    }
}
