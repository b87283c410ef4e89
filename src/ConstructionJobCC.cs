/*
 * Manages a building site for a placed recipe object until it is finished. Start stops the
 * object's particle effects, adds the job to the shared construction-job list and disables child
 * lights and most behaviours. It also dims the object to 0.3 alpha now and again through two
 * next-frame managers. Warning checks workers, reservation and ingredients and returns a flag plus
 * a localized message. Build fires a smoke event, restores opacity, destroys gathered ingredients,
 * re-enables what Start disabled, then removes this component and passes the object to the build
 * finalizer. Disabling releases the ingredients, and saves keep them as strings in _ingredients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using Signal;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

[Serializable]
[DefaultExecutionOrder(-1000)]
public class ConstructionJobCC : WorldObjectController<BuildingRecipeInfo>, IDeconstructable, IWarningFlagTarget
{
    [NotNull]
    private VoxelModel voxelModel;
    [NotNull]
    private ObjectDestroyer objectDestroyer;
    [NotNull]
    private SignalBus signalBus;
    [NotNull]
    private ObjectBuildFinalizer buildFinalizer;
    [NotNull]
    private RecipeUtil recipeUtil;
    [NotNull]
    private NextFrameManager2 nextFrameManager2;
    [NotNull]
    private NextFrameManager5 nextFrameManager5;
    [NotNull]
    private BuildabilityChecker buildabilityChecker;
    [NotNull]
    private TileEnumerator tileEnumerator;
    [NotNull]
    [ItemNotNull]
    private List<ConstructionJobCC> constructionJobs;
    [NotNull]
    [ItemNotNull]
    private List<ActorCC> actors;
    [NotNull]
    private FactionUtil factionUtil;
    [NotNull]
    private Localization localization;
    [NotNull]
    private TransparencyManager transparencyManager;
    
    [NonSerialized]
    [CanBeNull]
    public List<GameObject> ingredients = new List<GameObject>();
    
    [NonSerialized]
    [NotNull]
    private readonly List<Behaviour> toDeactivate = new List<Behaviour>();
    
    public bool MakeTransparentOnStart = true;
    public bool IsUpgradeJob;
    public bool needsToBeClearOfItems = true;

    /// <summary>
    /// Takes dependencies from the fast-path container. buildabilityChecker, constructionJobs and
    /// transparencyManager throw NullReferenceException when missing; the other fields are stored
    /// as given. A WarningFlagSpawnerCC is then added to the object and initialised with this job
    /// as its target.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        voxelModel = injectionFastPath.VoxelModel(this);
        objectDestroyer = injectionFastPath.objectDestroyer;
        signalBus = injectionFastPath.signalBus;
        buildFinalizer = injectionFastPath.buildFinalizer;
        recipeUtil = injectionFastPath.recipeUtil;
        nextFrameManager2 = injectionFastPath.nextFrameManager2;
        nextFrameManager5 = injectionFastPath.nextFrameManager5;
        buildabilityChecker = injectionFastPath.buildabilityChecker ?? throw new NullReferenceException(nameof(buildabilityChecker));
        tileEnumerator = injectionFastPath.tileEnumerator;
        constructionJobs = injectionFastPath.constructionJobs;
        localization = injectionFastPath.localization;
        if (constructionJobs == null)
            throw new NullReferenceException(nameof(constructionJobs));
        actors = injectionFastPath.actors;
        factionUtil = injectionFastPath.factionUtil;
        transparencyManager = injectionFastPath.transparencyManager ?? throw new NullReferenceException(nameof(transparencyManager));
        
        gameObject
            .AddComponentNotNull<WarningFlagSpawnerCC>()
            .Init(injectionFastPath, this);
    }

    /// <summary>
    /// Subclasses can return false to keep the job out of constructionJobs. Start and OnDisable
    /// both consult it, so adding and removing stay paired.
    /// </summary>
    protected virtual bool AddToConstructionJobList()
    {
        return true;
    }

    [CanBeNull]
    public GameObject DeconstuctableObject()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so this
        // returns null instead of throwing on gameObject.
        return this == null ? null : gameObject;
    }

    /// <summary>
    /// Intentionally empty; calling it through IDeconstructable triggers no extra work in this
    /// class.
    /// </summary>
    public void BeginDeconstruction()
    {
    }

    public virtual void Start()
    {                      
        var efx = GetComponentsInChildren<ParticleSystem>();
        if (efx != null)
            foreach (var e in efx)
                e.Stop();
            
        // A null job list means InjectFrom never ran, so the component falls back to
        // ExtInjection.Inject before the list is used on the next line.
        if (constructionJobs == null) 
            ExtInjection.Inject(this);
        
        if (AddToConstructionJobList()) 
            constructionJobs.Add(this);

        // toDeactivate gathers child lights plus this object's MonoBehaviours that lack
        // NotAffectedByConstructionJob. This component is removed from it so the job keeps
        // running. Build re-enables everything in the list.
        var lights = GetComponentsInChildren<Light>();	
        if (lights != null) 
            toDeactivate.AddRange(lights);

        var o = GetComponents<MonoBehaviour>()?.Where(AffectedByConstructionJob);
        if (o != null)
            toDeactivate.AddRange(o);
        
        toDeactivate.Remove(this);

        foreach (var b in toDeactivate)
            b.enabled = false;

        // The immediate 0.3 alpha is skipped for objects with IDontTouchTransparencyOnBuild.
        // MakeTransparent is also registered with both next-frame managers, so the dimming is
        // applied again when they run their callbacks.
        if (MakeTransparentOnStart)
        {
            if (gameObject.GetComponent<IDontTouchTransparencyOnBuild>() == null)
                transparencyManager.MakeTransparent(gameObject, 0.3f, true);

            nextFrameManager2.Register(MakeTransparent);
            nextFrameManager5.Register(MakeTransparent);
        }
    }

    /// <summary>
    /// Returns true for any non-null component whose type carries no NotAffectedByConstructionJob
    /// attribute, inherited ones included; those components stay disabled until Build.
    /// </summary>
    private bool AffectedByConstructionJob([CanBeNull] object arg)
    {
        if (arg == null)
            return false;
        return arg.GetType().GetCustomAttributes(typeof(NotAffectedByConstructionJob), inherit: true).Length == 0;
    }

    public bool FreeOfItems()
    {
        return !ItemsInTheWay().Any();
    }

    /// <summary>
    /// True only when the job requires a clear footprint and at least one item lies on it.
    /// </summary>
    public bool NeedsToClearItems()
    {
        return needsToBeClearOfItems && !FreeOfItems();
    }

    /// <summary>
    /// Rounds the Y rotation to whole degrees (89.6 becomes 90), finds the tile under the object
    /// and asks the buildability checker for the covered tiles with zero padding. The items on
    /// those tiles are flattened lazily, so they are read when enumerated. A destroyed object or
    /// one off the tile grid yields an empty list.
    /// </summary>
    [NotNull]
    [ItemNotNull]
    public IEnumerable<GameObject> ItemsInTheWay()
    {
        if (this == null || gameObject == null || transform == null)
            return new List<GameObject>();

        var rot = Mathf.RoundToInt(transform.rotation.eulerAngles.y);
        var tile = TileManager.Get(gameObject);

        if (tile == null)
            return new List<GameObject>();

        return buildabilityChecker.TilesCoveredByBuilding(objectType, tile, rot, padding: 0)
            .SelectMany(t => t.itemsOnTile);
    }

    private void MakeTransparent()
    {
        if (this != null && gameObject != null)
            transparencyManager.MakeTransparent(gameObject, 0.3f, true);
    }

    /// <summary>
    /// True when the job is disabled, when no ingredient list exists, or when recipeUtil reports
    /// nothing missing.
    /// </summary>
    public bool IngredientsPresent()
    {
        return !enabled || ingredients == null || MissingIngredient() == null;
    }

    [NotNull]
    public IEnumerable<ObjectType> Ingredients()
    {
        // Upgrade jobs ask for no ingredients, so recipeUtil is given an empty list.
        if (IsUpgradeJob)
            return new List<ObjectType>();

        return recipeUtil.BuiltFrom(type);
    }

    [CanBeNull]
    public ObjectType MissingIngredient()
    {
        return recipeUtil.MissingIngredient(Ingredients());
    }

    /// <summary>
    /// Scans every actor for a current task containing a Construct action whose task is this job;
    /// returns null when none does.
    /// </summary>
    [CanBeNull]
    public ActorCC ProducedBy()
    {
        return actors.FirstOrDefault(actor => actor.workSystem.task?.actions.Any(ConstructsThis) == true);
    }

    /// <summary>
    /// A reservation on this object counts as construction in progress.
    /// </summary>
    public bool InProgress()
    {
        return !ExtGameObjectReservation.Available(this);
    }

    private bool ConstructsThis([NotNull] AbstractAction a)
    {
        if (a is Construct construct)
            return construct.task == this;
        return false;
    }

    /// <summary>
    /// Runs whenever the component is disabled, including when Build sets enabled to false. It
    /// takes the job off the list and processes each non-null ingredient.
    /// </summary>
    private void OnDisable()
    {
        if (AddToConstructionJobList() && constructionJobs != null)
            constructionJobs.Remove(this);
        
        if (ingredients != null && transparencyManager != null)
        {
            foreach (var ingredient in ingredients
                .Where(e => e != null))
            {
                var tileOfIngredient = ingredient.GetTile();
                // An ingredient lying on a non-player tile is picked up and dropped on the nearest
                // free, solid, unreserved player tile. If no such tile exists, it stays where it
                // is.
                if (tileOfIngredient != null && tileOfIngredient.faction != Faction.Player)
                {
                    var playerTile = tileEnumerator.NearestTileWhere(
                        ingredient,
                        t => t != null
                             && t.faction == Faction.Player
                             && t.IsFreeSolidUnreservedTile());

                    if (playerTile != null)
                    {
                        tileOfIngredient.ProcessPickup(ingredient, carrier: null);
                        playerTile.ProcessDrop(ingredient, null, true, true);
                    }
                }

                // Every surviving ingredient is unreserved for this job and returned to full
                // opacity, whether or not it was moved.
                ExtGameObjectReservation.Free(this, ingredient);
                
                transparencyManager.MakeTransparent(ingredient, 1f, true);
            }   
        }
    }

    /// <summary>
    /// Only dims each present ingredient to 0.3 alpha; the ingredients are destroyed later in
    /// Build.
    /// </summary>
    public void ConsumeIngredients()
    {
        if (ingredients != null)
        {
            foreach (var ingredient in ingredients)
            {
                if (ingredient != null)
                {
                    transparencyManager.MakeTransparent(ingredient, 0.3f, true);
                }
            }
        }
    }
    
    /// <summary>
    /// this needs to restore transparency of ingredients that have been used for
    /// crafting a upgrade or are outside of the upgraded
    /// object
    /// </summary>
    public void RestoreIngredients()
    {
        if (ingredients != null)
        {
            foreach (var ingredient in ingredients)
            {
                if (ingredient != null)
                {
                    transparencyManager.MakeTransparent(ingredient, 1f, true);
                }
            }
        }
    }

    /// <summary>
    /// The order matters. Disabled components are re-enabled before this component goes. enabled =
    /// false triggers OnDisable, which unlists the job and frees ingredient reservations.
    /// gameObject is captured in gob before Destroy(this), so the finalizer still gets the object.
    /// </summary>
    public void Build()
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        
        signalBus.Fire(new SmokeCloudEvent(gameObject.SafePosition(), 0, _type: "MineCloud"));

        voxelModel.SetBuildProgress(1, gameObject.Meta().prefabNum);

        if (gameObject.GetComponent<IDontTouchTransparencyOnBuild>() == null)
            transparencyManager.MakeTransparent(gameObject, 1f, true);
                
        // Null entries are skipped, so ingredients that were already destroyed are ignored.
        if (ingredients != null)
            foreach (var ingredient in ingredients.NotNull())
                objectDestroyer.Destroy(ingredient);

        foreach (var comp in toDeactivate.NotNull())
            comp.enabled = true;

        enabled = false;
        
        var gob = gameObject;
        Destroy(this);
        buildFinalizer.Process(gob);
    }

    /// <summary>
    /// Checks run in priority order. First, no player actor with Construction priority (flagged).
    /// Next, such actors exist but none has the tool level (flagged). Then a reserved job, and
    /// present ingredients (both unflagged). Last, the first missing ingredient is named. Example:
    /// a lone builder with Crafting tool level 1 on a recipe needing 2 gets (true, NoTool).
    /// </summary>
    public (bool, string) Warning()
    {
        if (!ConstructionWorkerExists(ignoretool: true))
            return (true, localization.Get("UI.Build.NoWorker"));

        if (!ConstructionWorkerExists(ignoretool: false))
            return (true, localization.Get("UI.Build.NoTool"));

        if (InProgress())
            return (false, localization.Get("UI.Build.InProgress"));

        if (IngredientsPresent())
            return (false, localization.Get("UI.Build.AwaitingConstruction"));

        var missingIngredient = MissingIngredient();
        return missingIngredient == null
            ? (false, localization.Get("UI.Build.AwaitingConstruction"))
            : (true, localization.Get("UI.Build.MissingMaterials.Explicit", missingIngredient.localizedName));
    }

    /// <summary>
    /// True if any player-faction actor has a work system and preference, has Construction priority
    /// enabled and can access this job. Unless ignoretool is set, its Crafting tool level must also
    /// be at least the recipe's RequiredToolLevel. A null type makes every actor fail.
    /// </summary>
    public bool ConstructionWorkerExists(bool ignoretool)
    {
        return factionUtil.All(Faction.Player).Any(a =>
            a != null
            && a.workSystem != null
            && a.workSystem.preference != null
            && type != null
            && a.workSystem.preference.GetTaskPriority("Construction")
            && (ignoretool || a.workSystem.skillEvaluator.GetToolLevel("Crafting") >= type.RequiredToolLevel)
            && a.CanAccess(this));
    }

    /// <summary>
    /// String form of ingredients used only for saving. It is written as null when ingredients is
    /// null, and OnAfterDeserialize then leaves ingredients untouched.
    /// </summary>
    [SerializeField]
    private List<string> _ingredients;

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        if (ingredients != null)
            SerializationUtil.GameObjectListToString(ingredients, ref _ingredients);
        else
            _ingredients = null;
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        if (_ingredients != null)
        {
            // The list is created if needed before the saved references are resolved into it.
            if (ingredients == null)
                ingredients = new List<GameObject>();
            SerializationUtil.StringToGameObjectList(_ingredients, ingredients);
        }
    }
}
