/*
 * Gives world objects their services through plain properties, each a call to Get, which first
 * looks in a per-instance cache and otherwise asks the injected DiContainer, keeping only non-null
 * results. A type with no binding, or whose TryResolve gives null, reads as null and is looked up
 * again on every later read, so a service bound later is still found. ModelInfo and VoxelModel
 * build per-component values instead of cached ones, and the belt visualization is resolved afresh
 * on each read. diContainer must be injected before any property or method is used.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Service locator handed to every world object's InjectFrom, so that spawning an object costs a
/// few field reads instead of a reflective injection. Each service is resolved from the scene's
/// container on first read and kept. A service the scene does not have (the loader binds no
/// MapInfo, the menu has no DayNight object) reads as null, so this resolves in every scene
/// without creating anything at install time.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class InjectionFastPath
{
    /// <summary>
    /// Every Get and both per-component methods go through this container, so reading any property
    /// before injection has filled it ends in a null reference.
    /// </summary>
    [Inject, NotNull] public DiContainer diContainer;
    [Inject, NotNull] public SignalBus signalBus;

    /// <summary>
    /// Keyed by the requested type T, not by the object's runtime type, so List&lt;ActorCC&gt; and
    /// ActorCC are separate entries. Holds only non-null results, and an entry stays for the life
    /// of this object even if the container's binding later changes.
    /// </summary>
    [NotNull] private readonly Dictionary<Type, object> resolved = new Dictionary<Type, object>();

    /// <summary>
    /// The class constraint is what lets a miss return null for any service type.
    /// </summary>
    [CanBeNull]
    private T Get<T>() where T : class
    {
        // The cast cannot fail, because each entry is stored under the same T it was resolved as.
        if (resolved.TryGetValue(typeof(T), out var service)) return (T) service;
        // Optional: a scene object the scene lacks (no DayNight in the menu) also reads as null.
        var result = diContainer.HasBinding(typeof(T)) ? diContainer.TryResolve<T>() : null;
        // Null is never cached, so in a scene without the service (say no DayNight) each read
        // repeats HasBinding; once a binding appears, the next read resolves and keeps it.
        if (result != null) resolved[typeof(T)] = result;
        return result;
    }

    /// <summary>
    /// The model info of the object's type (as the ModelInfo binding in ObjectTypeDependencies).
    /// </summary>
    [NotNull]
    public ModelInfo ModelInfo([NotNull] Component component) =>
        component.NN("component").gameObject.GetObjectType().modelInfo.NN("modelInfo");

    /// <summary>
    /// A new voxel model bound to the component's GameObject (as the VoxelModel binding).
    /// </summary>
    [NotNull]
    public VoxelModel VoxelModel([NotNull] Component component)
    {
        var gameObject = component.NN("component").gameObject.NN("gameObject");
        // Instantiate creates and injects a new VoxelModel on every call, so two calls for the
        // same component give two separate models and none is kept here.
        var result = diContainer.Instantiate<VoxelModel>();
        // Init runs before the model is handed out, so callers always get a model already tied to
        // the component's GameObject.
        result.Init(gameObject);
        return result;
    }

    // Timing
    public NextFrameManager nextFrameManager => Get<NextFrameManager>();
    /// <summary>
    /// Each property below is one Get call: the first non-null read resolves and caches, and every
    /// later read returns that same instance.
    /// </summary>
    public NextFrameManager2 nextFrameManager2 => Get<NextFrameManager2>();
    public NextFrameManager5 nextFrameManager5 => Get<NextFrameManager5>();
    public EverySecondManager everySecondManager => Get<EverySecondManager>();
    public EveryFifthSecondManager everyFifthSecondManager => Get<EveryFifthSecondManager>();

    // Object creation and lifetime
    public ObjectFactory objectFactory => Get<ObjectFactory>();
    public SimpleObjectCreator simpleObjectCreator => Get<SimpleObjectCreator>();
    public ObjectDestroyer objectDestroyer => Get<ObjectDestroyer>();
    public ObjectTypeRepo objectTypeRepo => Get<ObjectTypeRepo>();
    public ItemTypes itemTypes => Get<ItemTypes>();
    public TagRepo tagRepo => Get<TagRepo>();
    public MetaRepositoryRegistrationService metaRepository => Get<MetaRepositoryRegistrationService>();
    public ObjectBuildFinalizer buildFinalizer => Get<ObjectBuildFinalizer>();
    public GameObjectManager gameObjectManager => Get<GameObjectManager>();
    public ObjectPositionManager objectPositionManager => Get<ObjectPositionManager>();
    public ObjectMaterialCombiner objectMaterialCombiner => Get<ObjectMaterialCombiner>();
    public UniversalVoxelModelUpdater voxelModelUpdater => Get<UniversalVoxelModelUpdater>();
    public TransparencyManager transparencyManager => Get<TransparencyManager>();
    public PopupFactory popupFactory => Get<PopupFactory>();
    public AnimationCollection animationCollection => Get<AnimationCollection>();

    // Tiles, map and world
    public TileEnumerator tileEnumerator => Get<TileEnumerator>();
    public MapInfo mapInfo => Get<MapInfo>();
    public MapSizeInfo mapSize => Get<MapSizeInfo>();
    public GlobalInfo globalInfo => Get<GlobalInfo>();
    public WorldController worldController => Get<WorldController>();
    public DayNight dayNight => Get<DayNight>();
    public WeatherController weatherController => Get<WeatherController>();
    public FogOfWarController fogOfWarController => Get<FogOfWarController>();
    public ZoneManager zoneManager => Get<ZoneManager>();
    public UnlockChecker unlockChecker => Get<UnlockChecker>();
    public UI.BuildingEvaluators.BuildabilityChecker buildabilityChecker => Get<UI.BuildingEvaluators.BuildabilityChecker>();
    public CampaignProgress campaignProgress => Get<CampaignProgress>();

    // Settings, localization, UI and input
    public PlayerSettings playerSettings => Get<PlayerSettings>();
    public Localization localization => Get<Localization>();
    public NameRepository nameRepository => Get<NameRepository>();
    public SelectionController selectionController => Get<SelectionController>();
    public InputUtil inputUtil => Get<InputUtil>();
    public UIRepo uiRepo => Get<UIRepo>();
    public ItemInfoTool itemInfoTool => Get<ItemInfoTool>();
    public AssistedModeDaemon assistedModeDaemon => Get<AssistedModeDaemon>();

    // Logistics and production
    public LogisticsJobManager logisticsJobManager => Get<LogisticsJobManager>();
    public LogisticsSystem logisticsSystem => Get<LogisticsSystem>();
    public LogisticsSystemStatusUtil logisticsStatusUtil => Get<LogisticsSystemStatusUtil>();
    /// <summary>
    /// Reads the same cache entry as logisticsStatusUtil, so both properties give one shared
    /// instance.
    /// </summary>
    public LogisticsSystemStatusUtil statusUtil => Get<LogisticsSystemStatusUtil>();
    public LogisticsConveyorConnectionFinder logisticsConveyorConnectionFinder => Get<LogisticsConveyorConnectionFinder>();
    public TransportJobFactory transportJobFactory => Get<TransportJobFactory>();
    public RecipeUtil recipeUtil => Get<RecipeUtil>();
    public ProductionTargetCalculator productionTargetCalculator => Get<ProductionTargetCalculator>();
    public TradeCaravanRecipeGenerator tradeCaravanRecipeGenerator => Get<TradeCaravanRecipeGenerator>();
    public MiningExecutor miningExecutor => Get<MiningExecutor>();
    public InserterPartFactory partFactory => Get<InserterPartFactory>();
    /// <summary>
    /// Skips the cache and Get's null handling: Zenject's Resolve throws when no binding matches,
    /// so in a scene without this binding the read fails instead of giving null.
    /// </summary>
    public ConveyorBeltDistVisualization distVisualization => diContainer.Resolve<ConveyorBeltDistVisualization>(); // bound Transient: each belt its own markers
    public WarningFlagSpawnerList warningFlagSpawnerList => Get<WarningFlagSpawnerList>();

    // Actors
    public FactionUtil factionUtil => Get<FactionUtil>();
    public ActorDirectController actorDirectController => Get<ActorDirectController>();
    public RecruitmentService recruitmentService => Get<RecruitmentService>();
    public Actions.NavigationUtil navigationUtil => Get<Actions.NavigationUtil>();
    public TaskTypeRepo taskCollection => Get<TaskTypeRepo>();
    public ZeppelinBehaviorFunctions behaviorFunctions => Get<ZeppelinBehaviorFunctions>();

    // Networks, look processors and trains
    public OverheadConveyorNetworkManager overheadConveyorNetworkManager => Get<OverheadConveyorNetworkManager>();
    public OverheadConveyorCartSpawner overheadConveyorCartSpawner => Get<OverheadConveyorCartSpawner>();
    public TrackSegmentManager trackSegmentManager => Get<TrackSegmentManager>();
    public TrackNetworkManager trackNetworkManager => Get<TrackNetworkManager>();
    public TrainPathFinder pathFinder => Get<TrainPathFinder>();
    public TrainMoveChecker moveChecker => Get<TrainMoveChecker>();
    public TrainStationPlatformInfoBuilder platformInfoBuilder => Get<TrainStationPlatformInfoBuilder>();
    public SemaphorePlacementEvaluator semaphorePlacementEvaluator => Get<SemaphorePlacementEvaluator>();
    public FourWayLookProcessorRoad lookProcessorRoad => Get<FourWayLookProcessorRoad>();
    public FourWayLookProcessorPowerLine lookProcessorPowerLine => Get<FourWayLookProcessorPowerLine>();
    public FourWayLookProcessorConnectedDecoration lookProcessorConnectedDecoration => Get<FourWayLookProcessorConnectedDecoration>();
    public TwoWayLookProcessorCB lookProcessorCB => Get<TwoWayLookProcessorCB>();
    public FourWayLookProcessorOC overheadConveyorLookProcessor => Get<FourWayLookProcessorOC>();

    // The lists DynamicObjectRepo binds (the same instances, so later adds are seen)
    public List<ActorCC> actors => Get<List<ActorCC>>();
    public List<ConveyorBeltCC> belts => Get<List<ConveyorBeltCC>>();
    public List<CarriageStationCC> carriageStations => Get<List<CarriageStationCC>>();
    public List<CarriageCC> carriages => Get<List<CarriageCC>>();
    public List<ClaimCC> claims => Get<List<ClaimCC>>();
    public List<ConstructionJobCC> constructionJobs => Get<List<ConstructionJobCC>>();
    /// <summary>
    /// The key is the exact contract type List&lt;IHopperCollectionOwner&gt;, so only a binding of
    /// that list type is found, not lists of the concrete owner classes.
    /// </summary>
    public List<IHopperCollectionOwner> hopperCollectionOwners => Get<List<IHopperCollectionOwner>>();
    public List<InserterCC> inserters => Get<List<InserterCC>>();
    public List<LocomotiveCC> locomotives => Get<List<LocomotiveCC>>();
    public List<MiningJobCC> miningjobs => Get<List<MiningJobCC>>();
    public List<OverheadConveyorCartCC> overheadConveyorCarts => Get<List<OverheadConveyorCartCC>>();
    public List<OverheadConveyorCC> overheadConveyorNodes => Get<List<OverheadConveyorCC>>();
    public List<PlayerClaimCC> playerClaims => Get<List<PlayerClaimCC>>();
    public List<TrackCC> tracks => Get<List<TrackCC>>();
    public List<TrainWagonCC> trainWagonCollection => Get<List<TrainWagonCC>>();
    public List<ZeppelinCC> zeppelins => Get<List<ZeppelinCC>>();
}
