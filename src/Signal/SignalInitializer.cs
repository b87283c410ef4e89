/*
 * Sets up Zenject signals for a dependency container. It installs the signal bus and then declares
 * every game signal type the bus will carry, so those types can be fired and subscribed through
 * SignalBus. Each declaration is marked OptionalSubscriber, which lets a signal be fired while
 * nothing listens to it. The class keeps no state; all its work happens in one static call made
 * with the container being installed.
 */
using System;
using JetBrains.Annotations;
using Zenject;

namespace Signal
{
    public class SignalInitializer
    {
        public static void Initialize([NotNull] DiContainer Container)
        {
            // A null container fails at once with ArgumentNullException, before anything is bound.
            if (Container == null)
                throw new ArgumentNullException(nameof(Container));

            // Installing first binds the SignalBus that resolves the declarations below; declared
            // signals with no installed bus could not be fired or subscribed.
            SignalBusInstaller.Install(Container);

            // A signal type must be declared here before SignalBus.Fire or Subscribe is used with
            // it, otherwise Zenject rejects the call at runtime. OptionalSubscriber only affects
            // firing with no listeners, which is then accepted; signals that have subscribers are
            // dispatched as usual.
            Container.DeclareSignal<CampaignLoadoutChanged>().OptionalSubscriber();
            Container.DeclareSignal<CargoShipModeChanged>().OptionalSubscriber();
            Container.DeclareSignal<CombatStateChanged>().OptionalSubscriber();
            Container.DeclareSignal<ConveyorBeltBuilt>().OptionalSubscriber();
            Container.DeclareSignal<EnemyClaimStateChanged>().OptionalSubscriber();
            // The periodic signals EveryFifthSecond, EverySecondSecond, EverySecond and
            // EveryQuarterSecond sit in different blocks; the order of declarations in this method
            // does not change how any signal is dispatched.
            Container.DeclareSignal<EveryFifthSecond>().OptionalSubscriber();
            Container.DeclareSignal<EverySecondSecond>().OptionalSubscriber();
            Container.DeclareSignal<HitpointsChanged>().OptionalSubscriber();
            Container.DeclareSignal<HoverTileChanged>().OptionalSubscriber();
            Container.DeclareSignal<InvalidateLogisticsPaths>().OptionalSubscriber();
            Container.DeclareSignal<MapWon>().OptionalSubscriber();
            Container.DeclareSignal<MiningTaskExecuted>().OptionalSubscriber();
            Container.DeclareSignal<MultiPageIPCPageChange>().OptionalSubscriber();
            Container.DeclareSignal<NameChanged>().OptionalSubscriber();
            Container.DeclareSignal<RobotModeChanged>().OptionalSubscriber();
            Container.DeclareSignal<SelectedFileChanged>().OptionalSubscriber();
            Container.DeclareSignal<StartObjectiveGroup>().OptionalSubscriber();
            Container.DeclareSignal<TrainScheduleChanged>().OptionalSubscriber();
            Container.DeclareSignal<VictoryEvent>().OptionalSubscriber();
            Container.DeclareSignal<WarningFlagSpawnedOrRemoved>().OptionalSubscriber();


            // This second block is declared exactly like the first, so splitting the list into two
            // groups has no effect on behaviour.
            Container.DeclareSignal<AcceptedGoodsChanged>().OptionalSubscriber();
            Container.DeclareSignal<ActorDied>().OptionalSubscriber();
            Container.DeclareSignal<AmbienceEvent>().OptionalSubscriber();
            Container.DeclareSignal<ArrowUpdateRequest>().OptionalSubscriber();
            Container.DeclareSignal<BordersChanged>().OptionalSubscriber();
            Container.DeclareSignal<BuildableOptionsChanged>().OptionalSubscriber();
            Container.DeclareSignal<BuildingActivationChanged>().OptionalSubscriber();
            Container.DeclareSignal<BuildingCategoryChanged>().OptionalSubscriber();
            Container.DeclareSignal<BuildingPlaced>().OptionalSubscriber();
            Container.DeclareSignal<BuildingRotated>().OptionalSubscriber();
            Container.DeclareSignal<ChangeInventoryMode>().OptionalSubscriber();
            Container.DeclareSignal<ClaimColorChanged>().OptionalSubscriber();
            Container.DeclareSignal<ClearWorldRequest>().OptionalSubscriber();
            Container.DeclareSignal<CritEvent>().OptionalSubscriber();
            Container.DeclareSignal<EventHappened>().OptionalSubscriber();
            Container.DeclareSignal<EverySecond>().OptionalSubscriber();
            Container.DeclareSignal<EveryQuarterSecond>().OptionalSubscriber();
            Container.DeclareSignal<FailEvent>().OptionalSubscriber();
            Container.DeclareSignal<ForceVisibilityUpdate>().OptionalSubscriber();
            Container.DeclareSignal<GameSettingsChanged>().OptionalSubscriber();
            Container.DeclareSignal<HouseInhabitantsChanged>().OptionalSubscriber();
            Container.DeclareSignal<InfoPanelNewSelection>().OptionalSubscriber();
            Container.DeclareSignal<InputBroadcast>().OptionalSubscriber();
            Container.DeclareSignal<InventoryTrackerTypeAdded>().OptionalSubscriber();
            Container.DeclareSignal<InventoryTrackerUpdate>().OptionalSubscriber();
            Container.DeclareSignal<ItemLoadedOntoShip>().OptionalSubscriber();
            Container.DeclareSignal<ItemUnLoadedFromShip>().OptionalSubscriber();
            Container.DeclareSignal<LoadingPhaseChanged>().OptionalSubscriber();
            Container.DeclareSignal<OverheadConveyorBuilt>().OptionalSubscriber();
            Container.DeclareSignal<ParticleColorEvent>().OptionalSubscriber();
            Container.DeclareSignal<PowerLineBuilt>().OptionalSubscriber();
            Container.DeclareSignal<PriorityChanged>().OptionalSubscriber();
            Container.DeclareSignal<ProductionChanged>().OptionalSubscriber();
            Container.DeclareSignal<RallyStateChange>().OptionalSubscriber();
            Container.DeclareSignal<ConnectedDecorationBuiltOrRemoved>().OptionalSubscriber();
            Container.DeclareSignal<RoadBuiltOrRemoved>().OptionalSubscriber();
            Container.DeclareSignal<SelectionChanged>().OptionalSubscriber();
            Container.DeclareSignal<SettlerColorAssignmentChanged>().OptionalSubscriber();
            Container.DeclareSignal<ShipCargoChanged>().OptionalSubscriber();
            Container.DeclareSignal<SkirmishSettingsChanged>().OptionalSubscriber();
            Container.DeclareSignal<SmokeCloudEvent>().OptionalSubscriber();
            Container.DeclareSignal<SoundEvent>().OptionalSubscriber();
            Container.DeclareSignal<WorkSoundEvent>().OptionalSubscriber();
            Container.DeclareSignal<TamingStateChanged>().OptionalSubscriber();
            Container.DeclareSignal<TaskPriorityChanged>().OptionalSubscriber();
            Container.DeclareSignal<ToggleUIVisibility>().OptionalSubscriber();
            Container.DeclareSignal<ToolChanged>().OptionalSubscriber();
            Container.DeclareSignal<TrackCountChanged>().OptionalSubscriber();
            Container.DeclareSignal<TrackLayerStateChanged>().OptionalSubscriber();
            Container.DeclareSignal<TrainStationModeChanged>().OptionalSubscriber();
            Container.DeclareSignal<HarbourModeChanged>().OptionalSubscriber();
            Container.DeclareSignal<TrainStatusChanged>().OptionalSubscriber();
            Container.DeclareSignal<TutorialMessage>().OptionalSubscriber();
            Container.DeclareSignal<UIActionChanged>().OptionalSubscriber();
            Container.DeclareSignal<ShowAllToggled>().OptionalSubscriber();
            Container.DeclareSignal<ColonistManagementScreenFilterChanged>().OptionalSubscriber();
            Container.DeclareSignal<ZoneRemoved>().OptionalSubscriber();
            Container.DeclareSignal<ZoneTilesChanged>().OptionalSubscriber();
            // Adding a new signal type means adding one more DeclareSignal line in either block,
            // after the bus install above.
            Container.DeclareSignal<DepotExitModeChanged>().OptionalSubscriber();
        }
    }
}
