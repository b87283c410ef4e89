/*
 * Runs one actor in the world. InjectFrom supplies its services. Init picks a name and faction.
 * SetFaction builds the per-actor subsystems: profession, work system, access colors, needs and
 * states. Once activated, a task generator loop runs through WelmeraThreadDispatcher with a
 * ThreadHandle; whenever the loop is replaced, the old handle is flagged cancelled. A periodic
 * callback advances needs and then states, and each frame moves the arrows. Favorites are chosen
 * on first use and kept by name, and the house is kept as a string that a delayed deserialize step
 * turns back into a reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

[Serializable]
public class ActorCC : WorldObjectController<ActorInfo>, IArrowCreator, INameOwner, IArrowListOwner
{
    /// <summary>
    /// While true, Activate starts no task loop.
    /// </summary>
    public bool idle;
    [NonSerialized] public HouseCC house;
    public Faction faction = Faction.Neutral;
    public bool dead;
    public float speedFactor = 1;
    public float needFactor = 1;
    public bool lastTaskWasIdleTask = true;
    /// <summary>
    /// GetArrowList returns this list itself, not a copy, so callers that change it change what
    /// UpdateArrows moves.
    /// </summary>
    [NonSerialized] [NotNull] private List<ArrowRenderer> arrows = new List<ArrowRenderer>();
    public bool IsSleeping;

    /// <summary>
    /// An empty value means no favorite has been chosen yet; the matching Get method picks one on
    /// first call and then looks the type up by this name.
    /// </summary>
    public string FavoriteFood;
    public string FavoriteDrink;
    public string FavoriteLeisureActivity;
    public string FavoriteDecoration;

    /// <summary>
    /// Keeps Activate from starting a second loop; SetFaction also reads it to decide whether to
    /// restart the loop after rebuilding the work system.
    /// </summary>
    [NonSerialized] public bool Activated;
    [CanBeNull] public ThoughtBubbleSpawnerCC thoughtBubbleSpawnerCc;
    [NonSerialized] [NotNull] public Profession profession;
    [NotNull] public NeedCollection needCollection;
    [NotNull] public ActorWorkSystem workSystem;
    [NotNull] public ActorColorRestriction colorRestriction;
    [NotNull] public ActorStateCollection stateCollection;

    [NotNull] private TileEnumerator tileEnumerator;
    [NotNull] private FactionUtil factionUtil;
    [NotNull] private NavigationUtil navigationUtil;
    [NotNull] private ItemTypes itemTypes;
    [NotNull] private EveryFifthSecondManager everyFifthSecondManager;
    [NotNull] private ObjectFactory objectFactory;
    [NotNull] private ObjectTypeRepo objectTypeRepo;
    [NotNull] private DiContainer diContainer;
    [CanBeNull] private NameRepository nameRepository;
    [CanBeNull] private CampaignProgress campaignProgress;
    [NotNull] public ModelInfo modelInfo;
    [NotNull] public VoxelModel voxelModel;
    /// <summary>
    /// Handle of the task loop now running, or null before the first start; before a new loop is
    /// registered, the old handle's cancelled flag is set.
    /// </summary>
    private ThreadHandle currentTaskLoop;

    /// <summary>
    /// Init and SetFaction use diContainer, factionUtil and nameRepository, which are only set
    /// here, so this must run before them.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        tileEnumerator = injectionFastPath.tileEnumerator;
        factionUtil = injectionFastPath.factionUtil;
        navigationUtil = injectionFastPath.navigationUtil;
        itemTypes = injectionFastPath.itemTypes;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        everyFifthSecondManager = injectionFastPath.everyFifthSecondManager;
        objectFactory = injectionFastPath.objectFactory;
        diContainer = injectionFastPath.diContainer;
        nameRepository = injectionFastPath.nameRepository;
        campaignProgress = injectionFastPath.campaignProgress;
        voxelModel = injectionFastPath.VoxelModel(this);
        modelInfo = injectionFastPath.ModelInfo(this);
    }

    public List<ArrowRenderer> GetArrowList()
    {
        return arrows;
    }

    public float GetActorSpeedModifier()
    {
        return stateCollection.Score;
    }

    public bool IsInCombat()
    {
        if (workSystem.task == null)
        {
            return false;
        }

        // The actor is in combat when its current task holds any Attack action; with no task it is
        // never in combat.
        return workSystem.task.actions.Any(action => action is Attack);
    }

    public bool CanAccess([NotNull] GameObject o)
    {
        return colorRestriction.CanAccess(this, o);
    }

    [Pure]
    public bool CanAccess([NotNull] MonoBehaviour o)
    {
        return colorRestriction.CanAccess(this, o);
    }

    public bool CanAccess([CanBeNull] Tile t)
    {
        // A null tile is never accessible.
        return t != null && colorRestriction.CanAccess(this, t);
    }

    public float AttackDamage()
    {
        return type.UnarmedMeleeAttack;
    }

    public class ThreadHandle
    {
        public bool cancelled;
    }

    public override void Init(ActorInfo _type, ObjectType _objectType)
    {
        base.Init(_type, _objectType);

        if (gameObject == null)
        {
            throw new NullReferenceException("gameObject");
        }

        faction = gameObject.Meta().faction;
        gameObject.isStatic = false;

        var metaInfo = gameObject.Meta();
        // Names from the repository for the type name take precedence over the type's own Names
        // list; if nothing is picked, the name becomes "???".
        IEnumerable<string> names = nameRepository?.NamesFor(_type.name);
        metaInfo.givenname = (names ?? _type.Names).RandomOrDefault() ?? "???";

        // A single entry such as "inheritfrom:Settler" replaces the name with one from the
        // repository list for "settler"; only the text between the first and second colon is used,
        // lowercased.
        if (_type.Names.Length == 1 && (_type.Names.First() ?? "?").StartsWith("inheritfrom:") && nameRepository != null)
        {
            string inheritType = (_type.Names.First() ?? "?").Split(':')[1] ?? "?";

            gameObject.Meta().givenname = nameRepository.NamesFor(inheritType.ToLower())?.RandomOrDefault() ?? "?";
        }

        // SetFaction builds every subsystem, so Init leaves the actor without a work system, needs
        // or states until this call.
        SetFaction(faction);

        diContainer.InstantiateComponent<CarryCC>(gameObject);
    }

    void Start()
    {
        // Registers NeedUpdate once with the every-fifth-second manager.
        everyFifthSecondManager.RegisterOnce(NeedUpdate, gameObject, "NeedUpdate");
    }

    public void Activate()
    {
        // Starts the loop only once and never while idle; the first argument is false here, while
        // ResetWorkSystem passes true.
        if (!Activated && !idle)
        {
            WelmeraThreadDispatcher.Register(workSystem.TaskGeneratorLoop(false, currentTaskLoop = new ThreadHandle()));
            Activated = true;
        }
    }

    void OnDisable()
    {
        factionUtil.All(faction).Remove(this);
    }

    private void NeedUpdate()
    {
        // The Unity null check covers a destroyed actor whose callback is still registered. A dead
        // or inactive actor's needs stay frozen.
        if (this != null && !dead && Activated)
        {
            // Needs advance by needFactor times five seconds, so a needFactor of 2 advances them
            // by 10.
            needCollection.Update(needFactor * 5); // 5 sec.
            stateCollection.UpdateState();
        }
    }

    public string GetName()
    {
        // Returns "?" when the object is destroyed, has no gameObject or has no meta yet.
        if (this == null)
        {
            return "?";
        }

        if (gameObject == null)
        {
            return "?";
        }

        if (!gameObject.HasMeta())
        {
            return "?"; // Probably in loading process.
        }

        return gameObject.Meta().givenname;
    }

    public void UpdateName(string newName)
    {
        if (gameObject.HasMeta())
        {
            gameObject.Meta().givenname = newName;
        }
    }

    void Update()
    {
        UpdateArrows();
    }

    /// <summary>
    /// Each frame, an arrow's start moves to one unit above the actor only once it has drifted past
    /// the square root of 1.5 (about 1.22 units). The arrow is then hidden when start and end are
    /// within 3 units. Example: an actor 2 units from the end gives 4 ≤ 9, so the arrow is hidden.
    /// Null or destroyed arrows are skipped.
    /// </summary>
    private void UpdateArrows()
    {
        if (this != null && transform != null)
        {
            foreach (var arrow in arrows)
            {
                if (arrow == null || arrow.gameObject == null || arrow.transform == null)
                {
                    continue;
                }

                var newPos = transform.position + Vector3.up;

                if ((arrow.start - newPos).sqrMagnitude > 1.5f) // Update only if far enough away.
                {
                    arrow.start = newPos;

                    if ((arrow.start - arrow.end).sqrMagnitude <= 3 * 3) // Not if too near.
                    {
                        arrow.gameObject.SetActive(false);
                    }
                    else
                    {
                        arrow.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    public void OnCreateArrows([NotNull] ArrowManager am)
    {
        // Vector3.zero stands for no target, so a task whose gizmo sits exactly at the origin gets
        // no arrow.
        var pos = workSystem.task?.activetask?.GizmoPosition ?? Vector3.zero;

        if (pos != Vector3.zero)
        {
            am.ArrowSettlerToObject(this, pos, am.CSettlerActiveTask);
        }

        UpdateArrows();
    }

    /// <summary>
    /// The order is: leave the faction list, retag the gameObject, join the list, stop the running
    /// loop, rebuild every subsystem, restart the loop if activated, then swap the thought bubble.
    /// Rebuilding replaces the old needs, states, color choices and queued work with fresh ones.
    /// </summary>
    public void SetFaction(Faction f)
    {
        factionUtil.All(faction).Remove(this);

        if (gameObject == null)
        {
            throw new NullReferenceException("gameObject");
        }

        gameObject.SetFaction(f);
        factionUtil.All(faction).Add(this);

        if (Activated)
        {
            workSystem.Abort();

            if (currentTaskLoop != null)
            {
                currentTaskLoop.cancelled = true;
            }
        }

        profession = diContainer.Instantiate<Profession>().Init(this, f);
        workSystem = diContainer.Instantiate<ActorWorkSystem>(new object[] { this });
        colorRestriction = diContainer.Instantiate<ActorColorRestriction>();
        // A new restriction starts with color 0, and AddAll widens it to all five colors, so after
        // a faction change the actor may access every claim color of its faction.
        colorRestriction.AddAll();
        workSystem.Initialize(this);

        needCollection = diContainer.Instantiate<NeedCollection>().Init(this);
        stateCollection = diContainer.Instantiate<ActorStateCollection>().Init(this); // After need collection!
        
        navigationUtil.Reset(this);

        if (Activated)
        {
            WelmeraThreadDispatcher.Register(workSystem.TaskGeneratorLoop(false, currentTaskLoop = new ThreadHandle()));
        }

        // The old bubble is always removed; only player actors get a new one.
        if (thoughtBubbleSpawnerCc != null)
        {
            Destroy(thoughtBubbleSpawnerCc);
        }

        if (f == Faction.Player)
        {
            thoughtBubbleSpawnerCc = diContainer.InstantiateComponent<ThoughtBubbleSpawnerCC>(this.gameObject);
        }
    }

    public void ResetWorkSystem()
    {
        // Sets preventsleep to 10 before restarting the work loop.
        needCollection.preventsleep = 10; // For 10 seconds. Essential for scripts.
        workSystem.Abort();

        // The old loop is cancelled and a new one is started with true even when the actor was
        // never activated; Activated is left unchanged.
        if (currentTaskLoop != null)
        {
            currentTaskLoop.cancelled = true;
        }

        WelmeraThreadDispatcher.Register(workSystem.TaskGeneratorLoop(true, currentTaskLoop = new ThreadHandle()));
    }

    public void Kill()
    {
        workSystem.Abort();
        // Setting dead stops NeedUpdate from advancing needs.
        dead = true;

        if (!string.IsNullOrEmpty(type.DeterministicLoot))
        {
            // Deterministic loot is parsed as a recipe string, and each resulting type spawns one
            // object.
            foreach (var t in Util.ParseRecipeString(type.DeterministicLoot).Select(objectTypeRepo.Get))
            {
                Spawn(t);
            }
        }

        for (int i = 0; i < type.RandomLootAmount; ++i)
        {
            // Each random drop is drawn from item types whose tier is at most the campaign tier,
            // or tier 1 without campaign progress. Example: RandomLootAmount 3 at tier 2 draws
            // three times from tiers up to 2.
            var item = itemTypes.Where(t => t != null && t.baseInfo.Tier <= (campaignProgress?.Tier ?? 1))
                .RandomOrDefault();
            Spawn(item);
        }
    }

    void Spawn([CanBeNull] ObjectType item)
    {
        // Uses the nearest accessible, free, solid, unreserved tile with 30 as the search
        // argument. A null item or no such tile spawns nothing, without error.
        var destination = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(this, 30);
        if (item != null && destination != null)
        {
            objectFactory.Create(item, destination);
        }
    }

    [CanBeNull]
    public ObjectType GetFavoriteFood()
    {
        // Picks once from visible object types this actor can eat. If there is no candidate the
        // name stays empty, so the pick is retried on the next call.
        if (string.IsNullOrEmpty(FavoriteFood))
        {
            var favoritefoods = objectTypeRepo.All.Where(i =>
                i != null &&
                type.CanEat(i) &&
                !i.baseInfo.InvisibleToUser);
            FavoriteFood = favoritefoods.RandomOrDefault()?.name;
        }

        // The stored name is resolved through the repository on every call, so the result is the
        // repository's object for that name.
        return !string.IsNullOrEmpty(FavoriteFood) ? objectTypeRepo.Get(FavoriteFood) : null;
    }

    [CanBeNull]
    public ObjectType GetFavoriteDrink()
    {
        if (string.IsNullOrEmpty(FavoriteDrink))
        {
            var favoritedrinks = objectTypeRepo.All.Where(i =>
                i != null &&
                type.CanDrink(i) &&
                !i.baseInfo.InvisibleToUser);
            FavoriteDrink = favoritedrinks.RandomOrDefault()?.name;
        }

        return !string.IsNullOrEmpty(FavoriteDrink) ? objectTypeRepo.Get(FavoriteDrink) : null;
    }

    [CanBeNull]
    public ObjectType GetFavoriteLeisureActivity()
    {
        if (string.IsNullOrEmpty(FavoriteLeisureActivity))
        {
            var favoriteactivities = objectTypeRepo.All.Where(i =>
                i != null &&
                i.socialBuildingInfo != null &&
                !i.baseInfo.InvisibleToUser);

            FavoriteLeisureActivity = favoriteactivities.RandomOrDefault()?.name;
        }

        return !string.IsNullOrEmpty(FavoriteLeisureActivity) ? objectTypeRepo.Get(FavoriteLeisureActivity) : null;
    }

    [CanBeNull]
    public ObjectType GetFavoriteDecoration()
    {
        if (string.IsNullOrEmpty(FavoriteDecoration))
        {
            var favoritedecoration = objectTypeRepo.All.Where(i =>
                i != null &&
                i.decorationInfo != null &&
                !i.baseInfo.InvisibleToUser);

            FavoriteDecoration = favoritedecoration.RandomOrDefault()?.name;
        }



        return !string.IsNullOrEmpty(FavoriteDecoration) ? objectTypeRepo.Get(FavoriteDecoration) : null;
    }

    public int GetFoodPreferenceValue([CanBeNull] GameObject arg)
    {
        // Preference values: 0 when unknown (null, no meta or no favorite), 1 for the favorite, 2
        // for anything else. The favorite is matched by reference against the repository object.
        if (arg == null || !arg.HasMeta() || GetFavoriteFood() == null)
        {
            return 0;
        }

        return ReferenceEquals(arg.GetObjectType(), GetFavoriteFood()) ? 1 : 2;
    }

    public int GetDrinkPreferenceValue([CanBeNull] GameObject arg)
    {
        if (arg == null || !arg.HasMeta() || GetFavoriteDrink() == null)
        {
            return 0;
        }

        return ReferenceEquals(arg.GetObjectType(), GetFavoriteDrink()) ? 1 : 2;
    }

    public int GetLeisureActivityPreferenceValue([CanBeNull] SocialBuildingCC arg)
    {
        if (arg == null || !arg.gameObject.HasMeta() || GetFavoriteLeisureActivity() == null)
        {
            return 0;
        }

        return ReferenceEquals(arg.GetObjectType(), GetFavoriteLeisureActivity()) ? 1 : 2;
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        // The house field is not serialized, so it is written to the _house string here and
        // resolved back in OnDelayedDeserialize.
        house.MonoBehaviourToString(ref _house);
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();

        // The serialized work system and its preference hold actor references that must point back
        // to this instance after loading.
        workSystem.actor = this; // Update reference.
        workSystem.preference.actor = this; // Update reference.
    }

    public override void OnDelayedDeserialize()
    {
        // The color restriction's services are injected again, the house is resolved from its
        // string and the needs get their actor back, all after the delayed step rather than in
        // OnAfterDeserialize.
        colorRestriction.Inject();
        _house.StringToMonoBehaviour(ref house);
        needCollection.actor = this;
    }

    [SerializeField] private string _house;
}
