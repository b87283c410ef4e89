/*
 * Keeps one live list per kind of game component so that other classes can read every registered
 * object of a given type. Add and Remove sort an object into lists by matching its runtime type.
 * BindLists hands the same list instances to a Zenject container for injection. Clear empties them
 * all when a Signal.ClearWorldRequest is fired. The list fields are readonly and Clear only
 * empties them in place, so any class that received a list through BindLists keeps seeing the
 * current contents. Initialize must run before the repo reacts to world clears, and Dispose
 * detaches that handler again.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Zenject;
using System;
using System.Linq;

/// <summary>
/// Implements Zenject's IInitializable and IDisposable so the container calls Initialize and
/// Dispose around the repo's lifetime. That is where the clear-world subscription is set up and
/// torn down.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class DynamicObjectRepo : IInitializable, IDisposable
{

    /// <summary>
    /// Filled by Zenject field injection after the object is built, so it cannot be used in a field
    /// initializer. Zenject calls Initialize after injection, which is why the subscription is made
    /// there.
    /// </summary>
    [Inject][NotNull] private SignalBus signalBus;

    /// <summary>
    /// Handler for Signal.ClearWorldRequest. It empties each list in place rather than replacing
    /// it, which the readonly fields require anyway. Code that got a list through BindLists
    /// therefore sees that list go empty instead of holding an old one. Items are only dropped from
    /// the lists and no method is called on them. A new list field must also be cleared here, or
    /// its entries outlive the world they belonged to.
    /// </summary>
    private void Clear()
    {
        _ActorCC.Clear();
        _AutoFarmCC.Clear();
        _AutomaticWorkshopCC.Clear();
        _ClaimCC.Clear();
        _CargoShipCC.Clear();
        _CarriageCC.Clear();
        _CarriageStationCC.Clear();
        _ConstructionJobCC.Clear();
        _ConnectedDecorationCC.Clear();
        _ConveyorBeltCC.Clear();
        _CombatRobotCC.Clear();
        _DeconstructCC.Clear();
        _DecorationCC.Clear();
        _DepotStorageCC.Clear();
        _DomesticAnimalCC.Clear();
        _EnemyClaimCC.Clear();
        _FarmLandCC.Clear();
        _FarmZoneCC.Clear();
        _GroveZoneCC.Clear();
        _HarbourCC.Clear();
        _HitpointCC.Clear();
        _HouseCC.Clear();
        _MountainCC.Clear();
        _InserterCC.Clear();
        // The interface lists hold the same objects as the concrete lists. Both kinds must be
        // emptied here because Clear does not go through Remove.
        _IBuilding.Clear();
        _IDeconstructable.Clear();
        _IDepot.Clear();
        _IInputStockpiles.Clear();
        _ILogisticsClient.Clear();
        _IOutputStockpiles.Clear();
        _LocomotiveCC.Clear();
        _ManualWorkshopCC.Clear();
        _MiningJobCC.Clear();
        _OverheadConveyorCartCC.Clear();
        _OverheadConveyorCC.Clear();
        _PastureZoneCC.Clear();
        _PastureAnimalCC.Clear();
        _PlantCC.Clear();
        _PlayerClaimCC.Clear();
        _PowerGeneratorCC.Clear();
        _RecruitingCC.Clear();
        _RecyclingWorkshopCC.Clear();
        _PowerLineCC.Clear();
        _RoadCC.Clear();
        _RobotCC.Clear();
        _SemaphoreCC.Clear();
        _ShipCC.Clear();
        _SocialBuildingCC.Clear();
        _StockpileZoneCC.Clear();
        _ToolCC.Clear();
        _TrackCC.Clear();
        _TradeCaravanCC.Clear();
        _TrainingDummyCC.Clear();
        _TrainWagonCC.Clear();
        _TrainFactoryCC.Clear();
        _TrainStationCC.Clear();
        _UpgradeableBuildingCC.Clear();
        _VeinCC.Clear();
        _ZeppelinCC.Clear();
        _ZeppelinStationCC.Clear();
        _ZeppelinFactoryCC.Clear();
    }


    /// <summary>
    /// Holds each ActorCC passed to Add. ActorCC is the first test in Add's returning chain, so an
    /// ActorCC is never placed in any later concrete list of that chain.
    /// </summary>
    [NotNull]
    private readonly List<ActorCC> _ActorCC = new();

    /// <summary>
    /// Registers each list object as a Zenject instance binding under its List&lt;T&gt; type. A
    /// class that injects, for example, List&lt;HouseCC&gt; then receives this repo's live list and
    /// sees later Add, Remove and Clear calls. A list added to the repo must also be bound here
    /// before it can be injected.
    /// </summary>
    public void BindLists([NotNull] DiContainer diContainer)
    {
        // Each call binds the list object itself, not a snapshot, so consumers share it with this
        // repo.
        diContainer.BindInstance(_ActorCC);
        diContainer.BindInstance(_AutomaticWorkshopCC);
        diContainer.BindInstance(_AutoFarmCC);
        diContainer.BindInstance(_CargoShipCC);
        diContainer.BindInstance(_CarriageCC);
        diContainer.BindInstance(_CarriageStationCC);
        diContainer.BindInstance(_ClaimCC);
        diContainer.BindInstance(_CombatRobotCC);
        diContainer.BindInstance(_ConstructionJobCC);
        diContainer.BindInstance(_ConnectedDecorationCC);
        diContainer.BindInstance(_ConveyorBeltCC);
        diContainer.BindInstance(_DeconstructCC);
        diContainer.BindInstance(_DecorationCC);
        diContainer.BindInstance(_DepotStorageCC);
        diContainer.BindInstance(_DomesticAnimalCC);
        diContainer.BindInstance(_EnemyClaimCC);
        diContainer.BindInstance(_FarmLandCC);
        diContainer.BindInstance(_FarmZoneCC);
        diContainer.BindInstance(_GroveZoneCC);
        diContainer.BindInstance(_HarbourCC);
        diContainer.BindInstance(_HitpointCC);
        diContainer.BindInstance(_HouseCC);
        diContainer.BindInstance(_InserterCC);
        // _IDepot is bound under its element type, List<IHopperCollectionOwner>, so consumers
        // inject it by that type.
        diContainer.BindInstance(_IDeconstructable);
        diContainer.BindInstance(_IDepot);
        diContainer.BindInstance(_IBuilding);
        diContainer.BindInstance(_IInputStockpiles);
        diContainer.BindInstance(_ILogisticsClient);
        diContainer.BindInstance(_IOutputStockpiles);
        diContainer.BindInstance(_LocomotiveCC);
        diContainer.BindInstance(_ManualWorkshopCC);
        diContainer.BindInstance(_MiningJobCC);
        diContainer.BindInstance(_MountainCC);
        diContainer.BindInstance(_OverheadConveyorCartCC);
        diContainer.BindInstance(_OverheadConveyorCC);
        diContainer.BindInstance(_PastureZoneCC);
        diContainer.BindInstance(_PastureAnimalCC);
        diContainer.BindInstance(_PlantCC);
        diContainer.BindInstance(_PlayerClaimCC);
        diContainer.BindInstance(_PowerGeneratorCC);
        diContainer.BindInstance(_PowerLineCC);
        diContainer.BindInstance(_RecruitingCC);
        diContainer.BindInstance(_RecyclingWorkshopCC);
        diContainer.BindInstance(_RoadCC);
        diContainer.BindInstance(_RobotCC);
        diContainer.BindInstance(_SemaphoreCC);
        diContainer.BindInstance(_ShipCC);
        diContainer.BindInstance(_SocialBuildingCC);
        diContainer.BindInstance(_StockpileZoneCC);
        diContainer.BindInstance(_ToolCC);
        diContainer.BindInstance(_TrackCC);
        diContainer.BindInstance(_TrainingDummyCC);
        diContainer.BindInstance(_TrainFactoryCC);
        diContainer.BindInstance(_TrainStationCC);
        diContainer.BindInstance(_TradeCaravanCC);
        diContainer.BindInstance(_TrainWagonCC);
        diContainer.BindInstance(_UpgradeableBuildingCC);
        diContainer.BindInstance(_VeinCC);
        diContainer.BindInstance(_ZeppelinCC);
        diContainer.BindInstance(_ZeppelinStationCC);
        diContainer.BindInstance(_ZeppelinFactoryCC);
    }

    [NotNull]
    private readonly List<AutoFarmCC> _AutoFarmCC = new();

    [NotNull]
    private readonly List<AutomaticWorkshopCC> _AutomaticWorkshopCC = new();

    [NotNull]
    private readonly List<CargoShipCC> _CargoShipCC = new();

    [NotNull]
    private readonly List<CarriageCC> _CarriageCC = new();

    [NotNull]
    private readonly List<CarriageStationCC> _CarriageStationCC = new();

    /// <summary>
    /// Filled from Add's returning chain after the ActorCC, farm, workshop, carriage and cargo ship
    /// tests. The claim group above that chain does not return, so an object that matched the claim
    /// group can also end up here.
    /// </summary>
    [NotNull]
    private readonly List<ClaimCC> _ClaimCC = new();

    [NotNull]
    private readonly List<ConstructionJobCC> _ConstructionJobCC = new();

    [NotNull]
    private readonly List<CombatRobotCC> _CombatRobotCC = new();

    /// <summary>
    /// Filled by an independent check in Add. A ConnectedDecorationCC that also matches
    /// DecorationCC is therefore kept in both lists.
    /// </summary>
    [NotNull]
    private readonly List<ConnectedDecorationCC> _ConnectedDecorationCC = new();

    [NotNull]
    private readonly List<ConveyorBeltCC> _ConveyorBeltCC = new();

    [NotNull]
    private readonly List<DeconstructCC> _DeconstructCC = new();
    [NotNull]
    private readonly List<DecorationCC> _DecorationCC = new();

    [NotNull]
    private readonly List<DepotStorageCC> _DepotStorageCC = new();

    /// <summary>
    /// Domestic and pasture animal checks are independent in Add and Remove. An animal matching
    /// both types sits in both lists.
    /// </summary>
    [NotNull]
    private readonly List<DomesticAnimalCC> _DomesticAnimalCC = new();

    /// <summary>
    /// The enemy claim, harbour and player claim lists are filled by one if/else-if group in Add,
    /// so an object goes into at most the first of them that matches.
    /// </summary>
    [NotNull]
    private readonly List<EnemyClaimCC> _EnemyClaimCC = new();

    [NotNull]
    private readonly List<FarmLandCC> _FarmLandCC = new();

    [NotNull]
    private readonly List<FarmZoneCC> _FarmZoneCC = new();

    /// <summary>
    /// In Add, GroveZoneCC is tested before FarmZoneCC in the returning chain, so an object
    /// matching both is kept only here. Remove tests it in its independent group instead.
    /// </summary>
    [NotNull]
    private readonly List<GroveZoneCC> _GroveZoneCC = new();

    [NotNull]
    private readonly List<HarbourCC> _HarbourCC = new();

    [NotNull]
    private readonly List<HouseCC> _HouseCC = new();

    /// <summary>
    /// Filled by an independent check, so a component with hit points also reaches its concrete
    /// list. For example, a RobotCC that is also a HitpointCC ends up in both.
    /// </summary>
    [NotNull]
    private readonly List<HitpointCC> _HitpointCC = new();

    [NotNull]
    private readonly List<InserterCC> _InserterCC = new();

    /// <summary>
    /// The interface lists below are filled by independent checks at the top of Add. One object may
    /// therefore sit in several of them as well as in a concrete list.
    /// </summary>
    [NotNull]
    private readonly List<IBuilding> _IBuilding = new();

    [NotNull]
    private readonly List<IDeconstructable> _IDeconstructable = new();

    /// <summary>
    /// Holds IHopperCollectionOwner items; Add and Remove match that interface for this list.
    /// </summary>
    [NotNull]
    private readonly List<IHopperCollectionOwner> _IDepot = new();

    [NotNull]
    private readonly List<IInputStockpiles> _IInputStockpiles = new();

    [NotNull]
    private readonly List<ILogisticsClient> _ILogisticsClient = new();

    [NotNull]
    private readonly List<IOutputStockpiles> _IOutputStockpiles = new();

    [NotNull] private readonly List<LocomotiveCC> _LocomotiveCC = new();

    [NotNull]
    private readonly List<ManualWorkshopCC> _ManualWorkshopCC = new();

    [NotNull]
    private readonly List<MountainCC> _MountainCC = new();

    [NotNull]
    private readonly List<MiningJobCC> _MiningJobCC = new();

    [NotNull]
    private readonly List<OverheadConveyorCartCC> _OverheadConveyorCartCC = new();

    [NotNull]
    private readonly List<OverheadConveyorCC> _OverheadConveyorCC = new();

    [NotNull]
    private readonly List<PastureZoneCC> _PastureZoneCC = new();

    [NotNull]
    private readonly List<PastureAnimalCC> _PastureAnimalCC = new();

    [NotNull]
    private readonly List<PlantCC> _PlantCC = new();

    [NotNull]
    private readonly List<PlayerClaimCC> _PlayerClaimCC = new();

    [NotNull]
    private readonly List<PowerGeneratorCC> _PowerGeneratorCC = new();

    [NotNull]
    private readonly List<RecruitingCC> _RecruitingCC = new();

    [NotNull]
    private readonly List<RecyclingWorkshopCC> _RecyclingWorkshopCC = new();

    [NotNull]
    private readonly List<PowerLineCC> _PowerLineCC = new();

    [NotNull]
    private readonly List<RoadCC> _RoadCC = new();

    /// <summary>
    /// Robot and combat robot checks are independent in both Add and Remove, so an object matching
    /// both is kept in, and later removed from, both lists.
    /// </summary>
    [NotNull]
    private readonly List<RobotCC> _RobotCC = new();

    [NotNull]
    private readonly List<SemaphoreCC> _SemaphoreCC = new();

    [NotNull]
    private readonly List<ShipCC> _ShipCC = new();

    [NotNull]
    private readonly List<SocialBuildingCC> _SocialBuildingCC = new();


    [NotNull]
    private readonly List<StockpileZoneCC> _StockpileZoneCC = new();

    [NotNull]
    private readonly List<ToolCC> _ToolCC = new();

    /// <summary>
    /// The trade caravan and upgradeable building checks are independent in Add, so these lists can
    /// share objects with lists filled by the returning chain.
    /// </summary>
    [NotNull]
    private readonly List<TradeCaravanCC> _TradeCaravanCC = new();

    [NotNull]
    private readonly List<TrackCC> _TrackCC = new();

    [NotNull]
    private readonly List<TrainWagonCC> _TrainWagonCC = new();

    [NotNull]
    private readonly List<TrainFactoryCC> _TrainFactoryCC = new();

    [NotNull]
    private readonly List<TrainStationCC> _TrainStationCC = new();

    [NotNull] private readonly List<TrainingDummyCC> _TrainingDummyCC = new();

    [NotNull]
    private readonly List<UpgradeableBuildingCC> _UpgradeableBuildingCC = new();

    [NotNull]
    private readonly List<VeinCC> _VeinCC = new();

    /// <summary>
    /// In Add, ZeppelinStationCC and ZeppelinFactoryCC are tested before ZeppelinCC. An object
    /// matching a station or factory type therefore never reaches this list through Add.
    /// </summary>
    [NotNull]
    private readonly List<ZeppelinCC> _ZeppelinCC = new();

    [NotNull]
    private readonly List<ZeppelinStationCC> _ZeppelinStationCC = new();

    [NotNull]
    private readonly List<ZeppelinFactoryCC> _ZeppelinFactoryCC = new();

    /// <summary>
    /// Files a component into every list whose type it matches, in three stages. First, independent
    /// if statements place it in each matching interface list and in a set of shared concrete
    /// lists, so one object can land in many. Next, the claim group places it in at most one of the
    /// enemy claim, harbour and player claim lists. Last, a chain that returns on its first match
    /// places it in at most one remaining concrete list. A null argument matches no pattern and
    /// changes nothing. Duplicates are not checked, so adding the same component twice lists it
    /// twice.
    /// </summary>
    public void Add([NotNull] Component thing)
    {
        // Example: a HouseCC that also implements IBuilding and ILogisticsClient is added to
        // _IBuilding and _ILogisticsClient here. It skips the claim group, then falls through the
        // chain until the HouseCC test adds it and returns.
        if (thing is IDeconstructable deconstructable)
        {
            _IDeconstructable.Add(deconstructable);
        }
        if (thing is IHopperCollectionOwner collectionOwner)
        {
            _IDepot.Add(collectionOwner);
        }
        if (thing is IInputStockpiles inputStockpiles)
        {
            _IInputStockpiles.Add(inputStockpiles);
        }
        if (thing is ILogisticsClient logisticsClient)
        {
            _ILogisticsClient.Add(logisticsClient);
        }
        if (thing is IOutputStockpiles outputStockpiles)
        {
            _IOutputStockpiles.Add(outputStockpiles);
        }
        if (thing is IBuilding building)
        {
            _IBuilding.Add(building);
        }
        // These concrete checks do not return, so the object goes on to the claim group and to the
        // chain below.
        if (thing is DepotStorageCC depotStorageCC)
        {
            _DepotStorageCC.Add(depotStorageCC);
        }
        if (thing is PastureAnimalCC pastureAnimalCC)
        {
            _PastureAnimalCC.Add(pastureAnimalCC);
        }
        if (thing is DomesticAnimalCC domesticAnimalCC)
        {
            _DomesticAnimalCC.Add(domesticAnimalCC);
        }
        if (thing is RobotCC robotCC)
        {
            _RobotCC.Add(robotCC);
        }
        if (thing is CombatRobotCC combatRobotCC)
        {
            _CombatRobotCC.Add(combatRobotCC);
        }
        if (thing is ConnectedDecorationCC connectedDecorationCC)
        {
            _ConnectedDecorationCC.Add(connectedDecorationCC);
        }
        if (thing is UpgradeableBuildingCC upgradeableBuildingCC)
        {
            _UpgradeableBuildingCC.Add(upgradeableBuildingCC);
        }
        if (thing is TradeCaravanCC tradeCaravanCC)
        {
            _TradeCaravanCC.Add(tradeCaravanCC);
        }
        if (thing is HitpointCC hitpointCC)
        {
            _HitpointCC.Add(hitpointCC);
        }
        // Only the first matching branch of this group runs, but the group does not return, so the
        // chain below still runs.
        if (thing is EnemyClaimCC enemyClaimCC)
        {
            _EnemyClaimCC.Add(enemyClaimCC);
        }
        else if (thing is HarbourCC harbourCC)
        {
            _HarbourCC.Add(harbourCC);
        }
        else if (thing is PlayerClaimCC playerClaimCC)
        {
            _PlayerClaimCC.Add(playerClaimCC);
        }

        // From here each match returns at once, so later tests never see an object that has
        // already been filed. Moving a test above another changes which list wins when a type
        // matches both.
        if (thing is ActorCC actorCC)
        {
            _ActorCC.Add(actorCC);
            return;
        }
        if (thing is AutoFarmCC AutoFarmCC)
        {
            _AutoFarmCC.Add(AutoFarmCC);
            return;
        }
        if (thing is AutomaticWorkshopCC automaticWorkshopCC)
        {
            _AutomaticWorkshopCC.Add(automaticWorkshopCC);
            return;
        }
        if (thing is CarriageCC carriageCC)
        {
            _CarriageCC.Add(carriageCC);
            return;
        }
        if (thing is CargoShipCC cargoShipCC)
        {
            _CargoShipCC.Add(cargoShipCC);
            return;
        }
        if (thing is CarriageStationCC carriageStationCC)
        {
            _CarriageStationCC.Add(carriageStationCC);
            return;
        }
        if (thing is ClaimCC claimCC)
        {
            _ClaimCC.Add(claimCC);
            return;
        }
        if (thing is ConstructionJobCC constructionJobCC)
        {
            _ConstructionJobCC.Add(constructionJobCC);
            return;
        }
        if (thing is ConveyorBeltCC conveyorBeltCC)
        {
            _ConveyorBeltCC.Add(conveyorBeltCC);
            return;
        }
        if (thing is DeconstructCC deconstructCC)
        {
            _DeconstructCC.Add(deconstructCC);
            return;
        }
        if (thing is DecorationCC decorationCC)
        {
            _DecorationCC.Add(decorationCC);
            return;
        }
        if (thing is FarmLandCC farmLandCC)
        {
            _FarmLandCC.Add(farmLandCC);
            return;
        }
        // Grove zone is tested ahead of farm zone, so an object matching both goes only to
        // _GroveZoneCC.
        if (thing is GroveZoneCC groveZoneCC)
        {
            _GroveZoneCC.Add(groveZoneCC);
            return;
        }
        if (thing is FarmZoneCC farmZoneCC)
        {
            _FarmZoneCC.Add(farmZoneCC);
            return;
        }
        if (thing is HouseCC houseCC)
        {
            _HouseCC.Add(houseCC);
            return;
        }
        if (thing is InserterCC inserterCC)
        {
            _InserterCC.Add(inserterCC);
            return;
        }
        if (thing is LocomotiveCC locomotiveCC)
        {
            _LocomotiveCC.Add(locomotiveCC);
            return;
        }
        if (thing is ManualWorkshopCC manualWorkshopCC)
        {
            _ManualWorkshopCC.Add(manualWorkshopCC);
            return;
        }
        if (thing is MiningJobCC miningJobCC)
        {
            _MiningJobCC.Add(miningJobCC);
            return;
        }
        if (thing is MountainCC mountainCC)
        {
            _MountainCC.Add(mountainCC);
            return;
        }
        if (thing is OverheadConveyorCartCC overheadConveyorCartCC)
        {
            _OverheadConveyorCartCC.Add(overheadConveyorCartCC);
            return;
        }
        if (thing is OverheadConveyorCC overheadConveyorCC)
        {
            _OverheadConveyorCC.Add(overheadConveyorCC);
            return;
        }
        if (thing is PastureZoneCC pastureZoneCC)
        {
            _PastureZoneCC.Add(pastureZoneCC);
            return;
        }
        if (thing is PlantCC plantCC)
        {
            _PlantCC.Add(plantCC);
            return;
        }
        if (thing is PowerGeneratorCC powerGeneratorCC)
        {
            _PowerGeneratorCC.Add(powerGeneratorCC);
            return;
        }
        if (thing is PowerLineCC powerLineCC)
        {
            _PowerLineCC.Add(powerLineCC);
            return;
        }
        if (thing is RecruitingCC recruitingCC)
        {
            _RecruitingCC.Add(recruitingCC);
            return;
        }
        if (thing is RecyclingWorkshopCC recyclingWorkshopCC)
        {
            _RecyclingWorkshopCC.Add(recyclingWorkshopCC);
            return;
        }
        if (thing is RoadCC roadCC)
        {
            _RoadCC.Add(roadCC);
            return;
        }
        if (thing is SemaphoreCC semaphoreCC)
        {
            _SemaphoreCC.Add(semaphoreCC);
            return;
        }
        if (thing is ShipCC shipCC)
        {
            _ShipCC.Add(shipCC);
            return;
        }
        if (thing is SocialBuildingCC socialBuildingCC)
        {
            _SocialBuildingCC.Add(socialBuildingCC);
            return;
        }
        if (thing is StockpileZoneCC stockpileZoneCC)
        {
            _StockpileZoneCC.Add(stockpileZoneCC);
            return;
        }
        if (thing is ToolCC toolCC)
        {
            _ToolCC.Add(toolCC);
            return;
        }
        if (thing is TrackCC trackCC)
        {
            _TrackCC.Add(trackCC);
            return;
        }
        if (thing is TrainingDummyCC trainingDummyCC)
        {
            _TrainingDummyCC.Add(trainingDummyCC);
            return;
        }
        if (thing is TrainWagonCC trainWagonCC)
        {
            _TrainWagonCC.Add(trainWagonCC);
            return;
        }
        if (thing is TrainFactoryCC trainFactoryCC)
        {
            _TrainFactoryCC.Add(trainFactoryCC);
            return;
        }
        if (thing is TrainStationCC trainStationCC)
        {
            _TrainStationCC.Add(trainStationCC);
            return;
        }
        if (thing is VeinCC veinCC)
        {
            _VeinCC.Add(veinCC);
            return;
        }
        // Station and factory are tested ahead of ZeppelinCC. Reordering these would change where
        // an object matching both lands.
        if (thing is ZeppelinStationCC zeppelinStationCC)
        {
            _ZeppelinStationCC.Add(zeppelinStationCC);
            return;
        }
        if (thing is ZeppelinFactoryCC zeppelinFactoryCC)
        {
            _ZeppelinFactoryCC.Add(zeppelinFactoryCC);
            return;
        }
        // The last test needs no return because nothing follows it. An object matching no test in
        // the chain stays only in the lists the earlier stages gave it, or in none.
        if (thing is ZeppelinCC zeppelinCC)
        {
            _ZeppelinCC.Add(zeppelinCC);
        }
    }

    /// <summary>
    /// Takes the object out of the lists it matches, accepting any object rather than only a
    /// Component. Interface lists and a group of concrete lists are checked independently, then a
    /// chain returns on its first match. What SafeRemove does for an item that is not in the list
    /// is up to that extension.
    /// </summary>
    public void Remove([NotNull] object thing)
    {
        // Interface removals come first and never return. An object leaves every interface list it
        // matches before its concrete list is handled.
        if (thing is IBuilding building)
        {
            _IBuilding.SafeRemove(building);
        }
        if (thing is IDeconstructable deconstructable)
        {
            _IDeconstructable.SafeRemove(deconstructable);
        }
        if (thing is IHopperCollectionOwner collectionOwner)
        {
            _IDepot.SafeRemove(collectionOwner);
        }
        if (thing is IInputStockpiles inputStockpiles)
        {
            _IInputStockpiles.SafeRemove(inputStockpiles);
        }
        if (thing is ILogisticsClient logisticsClient)
        {
            _ILogisticsClient.SafeRemove(logisticsClient);
        }
        if (thing is IOutputStockpiles outputStockpiles)
        {
            _IOutputStockpiles.SafeRemove(outputStockpiles);
        }
        // These checks are independent, unlike Add's else-if claim group, so an object matching
        // several of them is removed from each list.
        if (thing is EnemyClaimCC enemyClaimCC)
        {
            _EnemyClaimCC.SafeRemove(enemyClaimCC);
        }
        if (thing is GroveZoneCC groveZoneCC)
        {
            _GroveZoneCC.SafeRemove(groveZoneCC);
        }
        if (thing is ConnectedDecorationCC connectedDecorationCC)
        {
            _ConnectedDecorationCC.SafeRemove(connectedDecorationCC);
        }
        if (thing is HarbourCC harbourCC)
        {
            _HarbourCC.SafeRemove(harbourCC);
        }
        if (thing is PastureAnimalCC pastureAnimalCC)
        {
            _PastureAnimalCC.SafeRemove(pastureAnimalCC);
        }
        if (thing is PlayerClaimCC playerClaimCC)
        {
            _PlayerClaimCC.SafeRemove(playerClaimCC);
        }
        if (thing is DepotStorageCC depotStorageCC)
        {
            _DepotStorageCC.SafeRemove(depotStorageCC);
        }
        if (thing is DomesticAnimalCC domesticAnimalCC)
        {
            _DomesticAnimalCC.SafeRemove(domesticAnimalCC);
        }
        if (thing is HitpointCC hitpointCC)
        {
            _HitpointCC.SafeRemove(hitpointCC);
        }
        // Combat robot is checked before robot here, the reverse of Add. Neither check returns, so
        // an object matching both leaves both lists either way.
        if (thing is CombatRobotCC combatRobotCC)
        {
            _CombatRobotCC.SafeRemove(combatRobotCC);
        }
        if (thing is RobotCC robotCC)
        {
            _RobotCC.SafeRemove(robotCC);
        }
        if (thing is UpgradeableBuildingCC upgradeableBuildingCC)
        {
            _UpgradeableBuildingCC.SafeRemove(upgradeableBuildingCC);
        }
        if (thing is TradeCaravanCC tradeCaravanCC)
        {
            _TradeCaravanCC.SafeRemove(tradeCaravanCC);
        }
        // From here the first match removes the object and returns, so at most one list of this
        // chain is touched.
        if (thing is ActorCC actorCC)
        {
            _ActorCC.SafeRemove(actorCC);
            return;
        }
        if (thing is AutomaticWorkshopCC automaticWorkshopCC)
        {
            _AutomaticWorkshopCC.SafeRemove(automaticWorkshopCC);
            return;
        }
        if (thing is AutoFarmCC AutoFarmCC)
        {
            _AutoFarmCC.SafeRemove(AutoFarmCC);
            return;
        }
        if (thing is CargoShipCC cargoShipCC)
        {
            _CargoShipCC.SafeRemove(cargoShipCC);
            return;
        }
        if (thing is CarriageCC carriageCC)
        {
            _CarriageCC.SafeRemove(carriageCC);
            return;
        }
        if (thing is CarriageStationCC carriageStationCC)
        {
            _CarriageStationCC.SafeRemove(carriageStationCC);
            return;
        }
        if (thing is ClaimCC claimCC)
        {
            _ClaimCC.SafeRemove(claimCC);
            return;
        }
        if (thing is ConstructionJobCC constructionJobCC)
        {
            _ConstructionJobCC.SafeRemove(constructionJobCC);
            return;
        }
        if (thing is ConveyorBeltCC conveyorBeltCC)
        {
            _ConveyorBeltCC.SafeRemove(conveyorBeltCC);
            return;
        }
        if (thing is DeconstructCC deconstructCC)
        {
            _DeconstructCC.SafeRemove(deconstructCC);
            return;
        }
        if (thing is DecorationCC decorationCC)
        {
            _DecorationCC.SafeRemove(decorationCC);
            return;
        }
        if (thing is FarmLandCC farmLandCC)
        {
            _FarmLandCC.SafeRemove(farmLandCC);
            return;
        }
        if (thing is FarmZoneCC farmZoneCC)
        {
            _FarmZoneCC.SafeRemove(farmZoneCC);
            return;
        }
        if (thing is HouseCC houseCC)
        {
            _HouseCC.SafeRemove(houseCC);
            return;
        }
        if (thing is InserterCC inserterCC)
        {
            _InserterCC.SafeRemove(inserterCC);
            return;
        }
        if (thing is LocomotiveCC locomotiveCC)
        {
            _LocomotiveCC.SafeRemove(locomotiveCC);
            return;
        }
        if (thing is MountainCC mountainCC)
        {
            _MountainCC.SafeRemove(mountainCC);
            return;
        }
        if (thing is ManualWorkshopCC manualWorkshopCC)
        {
            _ManualWorkshopCC.SafeRemove(manualWorkshopCC);
            return;
        }
        if (thing is MiningJobCC miningJobCC)
        {
            _MiningJobCC.SafeRemove(miningJobCC);
            return;
        }
        if (thing is OverheadConveyorCartCC overheadConveyorCartCC)
        {
            _OverheadConveyorCartCC.SafeRemove(overheadConveyorCartCC);
            return;
        }
        if (thing is OverheadConveyorCC overheadConveyorCC)
        {
            _OverheadConveyorCC.SafeRemove(overheadConveyorCC);
            return;
        }
        if (thing is PastureZoneCC pastureZoneCC)
        {
            _PastureZoneCC.SafeRemove(pastureZoneCC);
            return;
        }
        if (thing is PlantCC plantCC)
        {
            _PlantCC.SafeRemove(plantCC);
            return;
        }
        if (thing is PowerGeneratorCC powerGeneratorCC)
        {
            _PowerGeneratorCC.SafeRemove(powerGeneratorCC);
            return;
        }
        if (thing is PowerLineCC powerLineCC)
        {
            _PowerLineCC.SafeRemove(powerLineCC);
            return;
        }
        if (thing is RecruitingCC recruitingCC)
        {
            _RecruitingCC.SafeRemove(recruitingCC);
            return;
        }
        if (thing is RecyclingWorkshopCC recyclingWorkshopCC)
        {
            _RecyclingWorkshopCC.SafeRemove(recyclingWorkshopCC);
            return;
        }
        if (thing is RoadCC roadCC)
        {
            _RoadCC.SafeRemove(roadCC);
            return;
        }
        if (thing is SemaphoreCC semaphoreCC)
        {
            _SemaphoreCC.SafeRemove(semaphoreCC);
            return;
        }
        if (thing is ShipCC shipCC)
        {
            _ShipCC.SafeRemove(shipCC);
            return;
        }
        if (thing is SocialBuildingCC socialBuildingCC)
        {
            _SocialBuildingCC.SafeRemove(socialBuildingCC);
            return;
        }
        if (thing is StockpileZoneCC stockpileZoneCC)
        {
            _StockpileZoneCC.SafeRemove(stockpileZoneCC);
            return;
        }
        if (thing is ToolCC toolCC)
        {
            _ToolCC.SafeRemove(toolCC);
            return;
        }
        if (thing is TrackCC trackCC)
        {
            _TrackCC.SafeRemove(trackCC);
            return;
        }
        if (thing is TrainingDummyCC trainingDummyCC)
        {
            _TrainingDummyCC.SafeRemove(trainingDummyCC);
            return;
        }
        if (thing is TrainWagonCC trainWagonCC)
        {
            _TrainWagonCC.SafeRemove(trainWagonCC);
            return;
        }
        if (thing is TrainFactoryCC trainFactoryCC)
        {
            _TrainFactoryCC.SafeRemove(trainFactoryCC);
            return;
        }
        if (thing is TrainStationCC trainStationCC)
        {
            _TrainStationCC.SafeRemove(trainStationCC);
            return;
        }
        if (thing is VeinCC veinCC)
        {
            _VeinCC.SafeRemove(veinCC);
            return;
        }
        if (thing is ZeppelinCC zeppelinCC)
        {
            _ZeppelinCC.SafeRemove(zeppelinCC);
            return;
        }
        if (thing is ZeppelinStationCC zeppelinStationCC)
        {
            _ZeppelinStationCC.SafeRemove(zeppelinStationCC);
            return;
        }
        if (thing is ZeppelinFactoryCC zeppelinFactoryCC)
        {
            _ZeppelinFactoryCC.SafeRemove(zeppelinFactoryCC);
        }
    }

    /// <summary>
    /// Zenject calls this after injection, so signalBus is set by then. Subscribing Clear makes
    /// every list empty when a world clear is requested; without it, the lists would keep entries
    /// from the previous world.
    /// </summary>
    public void Initialize()
    {
        signalBus.Subscribe<Signal.ClearWorldRequest>(Clear);
    }
    /// <summary>
    /// Detaches Clear when the container is torn down, so the bus no longer calls into this repo.
    /// TryUnsubscribe does not throw when the subscription is absent, for example if Initialize
    /// never ran.
    /// </summary>
    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(Clear);
    }
}
