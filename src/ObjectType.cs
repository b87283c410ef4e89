/*
 * Describes one kind of game object as a collection of component infos and derives from them the
 * flags that other code filters on. PostInit runs three steps in a fixed order. InitComponents
 * makes sure BaseInfo and ModelInfo exist and caches each component in a typed field. InitTags
 * sets the item, food and visibility tags, and InitDerivedProperties then uses those tags and
 * fields to compute selectability, tile registration, collision and demo availability. InitStrings
 * and InitTooltip fill the localized texts separately, and GetIcon loads an icon when it is
 * needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ObjectType : InfoCollection, IComparable<ObjectType> {
    /// <summary>
    /// Every object has BaseInfo component.
    /// </summary>
    [NotNull]
    public BaseInfo baseInfo;

    /// <summary>
    /// Every object has ModelInfo component.
    /// </summary>
    [NotNull]
    public ModelInfo modelInfo;

    /// <summary>
    /// Item component.
    /// </summary>
    [CanBeNull]
    public ItemInfo itemInfo;
    /// <summary>
    /// This field and those that follow are filled by InitComponents and stay null when that
    /// component is absent.
    /// </summary>
    [CanBeNull] public FarmLandInfo farmLandInfo;
    [CanBeNull] public DecorationInfo decorationInfo;
    [CanBeNull] public MountainInfo mountainInfo;
    [CanBeNull] public BuildingInfo buildingInfo;
    [CanBeNull] public MineableInfo mineableInfo;
    [CanBeNull] public BuildingRecipeInfo recipeInfo;
    [CanBeNull] public FoundationInfo foundationInfo;
    [CanBeNull] public ClaimInfo claimInfo;
    [CanBeNull] public ActorInfo actorInfo;
    [CanBeNull] public GarbageDumpInfo garbageDumpInfo;
    [CanBeNull] public NaturalResourceInfo naturalResourceInfo;
    [CanBeNull] public BackerRaftInfo backerRaftInfo;
    [CanBeNull] public LocomotiveInfo locomotiveInfo;
    [CanBeNull] public InserterInfo inserterInfo;
    [CanBeNull] public TileInfo tileInfo;
    [CanBeNull] public WindInfo windInfo;
    [CanBeNull] public BirdInfo birdInfo;
    [CanBeNull] public TrainWagonInfo trainWagonInfo;
    [CanBeNull] public RoadInfo roadInfo;
    [CanBeNull] public RobotInfo robotInfo;
    [CanBeNull] public CargoShipInfo cargoShipInfo;
    [CanBeNull] public ManualWorkshopInfo manualWorkshopInfo;
    [CanBeNull] public AutomaticWorkshopInfo automaticWorkshopInfo;
    [CanBeNull] public AbstractWorkshopInfo abstractWorkshopInfo;
    [CanBeNull] public ProjectileInfo projectileInfo;
    [CanBeNull] public ConnectedDecorationInfo connectedDecorationInfo;
    [CanBeNull] public CarriageInfo carriageInfo;
    [CanBeNull] public ConveyorBeltInfo conveyorBeltInfo;
    [CanBeNull] public PlantInfo plantInfo;
    [CanBeNull] public TrackInfo trackInfo;
    [CanBeNull] public SpawnerInfo spawnerInfo;
    [CanBeNull] public DepotInfo depotInfo;
    [CanBeNull] public SocialBuildingInfo socialBuildingInfo;
    [CanBeNull] public DomesticAnimalInfo domesticAnimalInfo;
    /// <summary>
    /// Holds the same BuildingRecipeInfo component as recipeInfo.
    /// </summary>
    [CanBeNull] public BuildingRecipeInfo buildingRecipeInfo;
    [CanBeNull] public ToolInfo toolInfo;
    [CanBeNull] public PastureAnimalInfo pastureAnimalInfo;
    [CanBeNull] public HouseInfo houseInfo;
    [CanBeNull] public SemaphoreInfo semaphoreInfo;
    [CanBeNull] public VisibilityUpdaterInfo visibilityUpdaterInfo;
    /// <summary>
    /// InitStrings and InitComponents use these injected services, so injection must be finished
    /// before either one runs.
    /// </summary>
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private KeyWordProcessor keyWordProcessor;
    [Inject, NotNull] private DiContainer diContainer;
    /// <summary>
    /// When this is not bound, GetIcon skips generating icons.
    /// </summary>
    [InjectOptional, CanBeNull] private LazyInject<InGameIconGenerator> inGameIconGenerator;

    /// <summary>
    /// Tag for easier component/item filtering.
    /// </summary>
    public bool IsItem;
    /// <summary>
    /// InitTags copies this from itemInfo, and it is false for non-items.
    /// </summary>
    public bool IsDrink;
    public bool IsFood;

    /// <summary>
    /// Tag for easier object filtering. True, if object can appear on selection rect.
    /// </summary>
    public bool IsSelectable;
    /// <summary>
    /// Object won't move in time. Trees, rocks, buildings.
    /// </summary>
    public bool IsImmobile;

    /// <summary>
    /// An empty Overhang counts as none here, while AddedToStuffOnTile and InvisibleToUser test
    /// only for null. This reads baseInfo.InvisibleToUser, not the broader InvisibleToUser field.
    /// </summary>
    public bool NeedsIcon {
        get {
            return string.IsNullOrEmpty(modelInfo.Overhang) && !baseInfo.InvisibleToUser;
        }
    }

    [NotNull] public string localizedName;
    [NotNull] public string localizedDesc;
    [NotNull] public string localizedDescStripped;
    [NotNull] public List<String> tooltipTexts = new List<String>();

    /// <summary>
    /// InitTags sets this to true for tiles, projectiles, objects with any Overhang value, and
    /// objects hidden by baseInfo.
    /// </summary>
    public bool InvisibleToUser;

    public UserModInfoCollection mod;

    /// <summary>
    /// AvailableInDemo compares each element's exact runtime type with this list, so a subclass of
    /// a listed type is not locked unless it is listed itself.
    /// </summary>
    [NotNull] private readonly Type[] TypesLockedInDemo = {
        typeof(DepotInfo),
        typeof(InserterInfo),
        typeof(HarbourInfo),
        typeof(TrainFactoryInfo),
        typeof(TrainStationInfo),
        typeof(ZeppelinDepotInfo),
        typeof(ZeppelinStationInfo),
        typeof(DepotInfo),
        typeof(AutoFarmInfo),
        typeof(HouseInfo),
        typeof(AutomaticWorkshopInfo),
        typeof(FilterInserterInfo),
        typeof(OverheadConveyorInfo),
        typeof(ConveyorBeltInfo),
        typeof(FoundationInfo)
    };

    /// <summary>
    /// Info texture for displaying in GUI.
    /// </summary>
    /// <returns>Icon.</returns>
    [CanBeNull]
    public Texture2D GetIcon() {
        if (!NeedsIcon) {
            return IconTextureBuffer.Get("Empty");
        }

        // If there is no usable texture, the optional generator is asked to load one. The check
        // then runs again, and "Empty" is returned if there is still no texture.
        if (modelInfo.icon == null || !modelInfo.icon.ToString().Contains("Texture2D")) {
            // ReSharper disable once ConstantNullCoalescingCondition
            if (inGameIconGenerator != null && inGameIconGenerator.Value != null) {
                inGameIconGenerator.Value.LoadFromFile(this);
            }
        }

        if (modelInfo.icon == null || !modelInfo.icon.ToString().Contains("Texture2D")) {
            return IconTextureBuffer.Get("Empty");
        }

        return modelInfo.icon;
    }

    public bool NeedsLocalization {
        // The property pattern is false when tileInfo is null.
        get { return IsSelectable || tileInfo is { Fertile: true }; }
    }

    /// <summary>
    /// True - Adds the object to the stuffOnTile of a tile.
    /// </summary>
    public bool AddedToStuffOnTile;

    public bool NeedsCollisionBox;
    public bool ShowInDebugBuildPanel;
    public bool AvailableInDemo;

    private string appliedLanguage;
    public bool RequiresLogisticsBufferUpdate {
        get {
            return inserterInfo != null || depotInfo != null || conveyorBeltInfo != null;
        }
    }

    /// <summary>
    /// Names are compared by ordinal, so sorting is case-sensitive by character code and "Zebra"
    /// sorts before "apple".
    /// </summary>
    public int CompareTo([NotNull] ObjectType obj) {
        return string.Compare(name, obj.name, StringComparison.Ordinal);
    }

    public override void PostInit() {
        base.PostInit();

        InitComponents();

        InitTags();

        InitDerivedProperties();
    }

    public void InitTooltip([NotNull] ObjectTypeTextInfo objectTypeTextInfo) {
        tooltipTexts = objectTypeTextInfo.GetTooltipTexts(this).ToList();
    }

    /// <summary>
    /// Does its work only when the language differs from the one last applied. A name with no
    /// translation becomes the raw name plus "?", and the stripped description is the localized
    /// description after keyword processing.
    /// </summary>
    public void InitStrings() {
        if (appliedLanguage == localization.Get("language")) {
            return;
        }

        appliedLanguage = localization.Get("language");
        localizedName = localization.SafeGet("ObjectType." + name) ?? name + "?";
        localizedDesc = localization.Get("ObjectType." + name + ".Desc");
        localizedDescStripped = keyWordProcessor.Process(localizedDesc, out _);
    }

    private void InitDerivedProperties() {
        // && binds tighter than ||, so the building term means a building that is not a track. The
        // TrackInfo check below then clears the flag even if another term matched.
        IsSelectable =
            mineableInfo != null ||
            baseInfo.Selectable ||
            buildingInfo != null && buildingInfo is not TrackInfo ||
            actorInfo != null || this.CI<VeinInfo>() != null || this.CI<CarriageInfo>() != null ||
            claimInfo != null || itemInfo != null || naturalResourceInfo != null || backerRaftInfo != null ||
            locomotiveInfo != null || trainWagonInfo != null
            || inserterInfo != null;

        if (this.CI<TrackInfo>() != null) {
            IsSelectable = false;
        }

        // True only for objects with a null Overhang that respect fog of war, are not auto-removed
        // scenery, have RegisterToRepository set and carry none of the listed road, tile,
        // farmland, foundation, actor, bird or vehicle components.
        AddedToStuffOnTile = modelInfo.Overhang == null &&
                             !baseInfo.IgnoreFogOfWar &&
                             !baseInfo.IsAutoRemoveScenery &&
                             roadInfo == null && tileInfo == null && farmLandInfo == null
                             && foundationInfo == null && actorInfo == null && birdInfo == null
                             && locomotiveInfo == null && trainWagonInfo == null && this.CI<CarriageInfo>() == null
                             && this.CI<OverheadConveyorCartInfo>() == null && this.CI<ZeppelinInfo>() == null &&
                             cargoShipInfo == null
                             && baseInfo.RegisterToRepository;
        // Reads IsItem and InvisibleToUser, so InitTags must run first. Buildings never get a
        // collision box here, even when selectable.
        NeedsCollisionBox = (IsSelectable || IsItem) && buildingInfo == null;
        ShowInDebugBuildPanel = !InvisibleToUser && modelInfo.Overhang == null && tileInfo == null;
        
        // True when no non-null element has a type listed in TypesLockedInDemo.
        AvailableInDemo = elements.None(e => {
            return e != null && TypesLockedInDemo.Contains(e.GetType());
        });
    }

    [NotNull]
    public string Category() {
        // The building category takes precedence, so a building that is also an item reports its
        // building category. Other objects are "Item", "Actor" or "None".
        if (buildingInfo != null) {
            return buildingInfo.Category;
        }

        if (IsItem) {
            return "Item";
        }

        return actorInfo == null ? "None" : "Actor";
    }

    private void InitTags() {
        IsItem = itemInfo != null;
        IsDrink = itemInfo?.IsDrink ?? false;
        IsFood = itemInfo?.IsFood ?? false;
        // Immobile means there is no item, actor, carriage, locomotive, pasture animal, inserter
        // or bird component, fog of war is respected and batching is allowed.
        IsImmobile =
            itemInfo == null
            && actorInfo == null
            && carriageInfo == null
            && locomotiveInfo == null
            && pastureAnimalInfo == null
            && inserterInfo == null
            && birdInfo == null
            && !baseInfo.IgnoreFogOfWar
            && baseInfo.AllowBatching
            ;
        InvisibleToUser = tileInfo != null || projectileInfo != null || modelInfo.Overhang != null || baseInfo.InvisibleToUser;
    }

    public ObjectType([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name) { }

    public override string ToString() {
        return "Object type: " + name;
    }

    private void InitComponents() {
        // Missing BaseInfo and ModelInfo are created through the DI container and added, so the
        // CINN lookups below find them. Every other field is a lookup that is null when the
        // component is absent.
        if (this.CI<BaseInfo>() == null) {
            // ReSharper disable once RedundantSuppressNullableWarningExpression
            Add(diContainer!.Instantiate<BaseInfo>());
        }

        if (this.CI<ModelInfo>() == null) {
            // ReSharper disable once RedundantSuppressNullableWarningExpression
            Add(diContainer!.Instantiate<ModelInfo>());
        }

        baseInfo = this.CINN<BaseInfo>();
        modelInfo = this.CINN<ModelInfo>();
        connectedDecorationInfo = this.CI<ConnectedDecorationInfo>();
        itemInfo = this.CI<ItemInfo>();
        buildingInfo = this.CI<BuildingInfo>();
        mineableInfo = this.CI<MineableInfo>();
        recipeInfo = this.CI<BuildingRecipeInfo>();
        foundationInfo = this.CI<FoundationInfo>();
        buildingRecipeInfo = this.CI<BuildingRecipeInfo>();
        claimInfo = this.CI<ClaimInfo>();
        actorInfo = this.CI<ActorInfo>();
        carriageInfo = this.CI<CarriageInfo>();
        naturalResourceInfo = this.CI<NaturalResourceInfo>();
        backerRaftInfo = this.CI<BackerRaftInfo>();
        locomotiveInfo = this.CI<LocomotiveInfo>();
        trackInfo = this.CI<TrackInfo>();
        pastureAnimalInfo = this.CI<PastureAnimalInfo>();
        inserterInfo = this.CI<InserterInfo>();
        tileInfo = this.CI<TileInfo>();
        birdInfo = this.CI<BirdInfo>();
        farmLandInfo = this.CI<FarmLandInfo>();
        projectileInfo = this.CI<ProjectileInfo>();
        mountainInfo = this.CI<MountainInfo>();
        cargoShipInfo = this.CI<CargoShipInfo>();
        roadInfo = this.CI<RoadInfo>();
        robotInfo = this.CI<RobotInfo>();
        visibilityUpdaterInfo = this.CI<VisibilityUpdaterInfo>();
        manualWorkshopInfo = this.CI<ManualWorkshopInfo>();
        automaticWorkshopInfo = this.CI<AutomaticWorkshopInfo>();
        abstractWorkshopInfo = this.CI<AbstractWorkshopInfo>();
        plantInfo = this.CI<PlantInfo>();
        spawnerInfo = this.CI<SpawnerInfo>();
        garbageDumpInfo = this.CI<GarbageDumpInfo>();
        depotInfo = this.CI<DepotInfo>();
        conveyorBeltInfo = this.CI<ConveyorBeltInfo>();
        trainWagonInfo = this.CI<TrainWagonInfo>();
        domesticAnimalInfo = this.CI<DomesticAnimalInfo>();
        toolInfo = this.CI<ToolInfo>();
        houseInfo = this.CI<HouseInfo>();
        decorationInfo = this.CI<DecorationInfo>();
        semaphoreInfo = this.CI<SemaphoreInfo>();
        socialBuildingInfo = this.CI<SocialBuildingInfo>();
        windInfo = this.CI<WindInfo>();
    }

    /// <summary>
    /// Null is ignored. Only the element list changes, and the typed fields set by InitComponents
    /// still refer to the removed component.
    /// </summary>
    public void RemoveCI([CanBeNull] ComponentInfo eci) {
        if (eci != null) {
            elements.SafeRemove(eci);
        }
    }
}
