/*
 * Runs a production building: it turns recipe inputs into output objects, tracks which recipes are
 * active, and links the building to its input and output stockpiles. InjectFrom supplies the
 * services. Start turns the type's local input and output spots into world positions and tiles,
 * spawns boxes and builds the effects object. ExecuteProduction destroys the consumed inputs,
 * creates outputs through CreateOutputs and CreateOutput, registers them and may return a
 * transport job. The random output pick is kept in a field that RegisterProduction reads right
 * afterwards, so those calls must stay in that order. Active recipes and stockpiles are saved as
 * strings and JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

[Serializable]
public abstract class AbstractWorkshopCC : BuildingCC<AbstractWorkshopInfo>, IFinalizationCallbackReceiver,
                                           IOutputStockpiles, IInputStockpiles, ICloneableBuilding, IPriorityOwner,
                                           IProductionStatus, IWarningFlagTarget, IProductionSelection, IDeconstructable
{
    /// <summary>
    /// Created in Start through the DI container; Update, OnFinalize and the load callback check it
    /// for null before use.
    /// </summary>
    [NonSerialized] [NotNull]
    public WorkshopEffects effects;

    /// <summary>
    /// Recipes the player has enabled. ToggleRecipe, Start, CloneBuildingFrom and
    /// OnAfterDeserialize change it, and it is saved as recipe strings in _activeJobs.
    /// </summary>
    [NonSerialized]
    [NotNull]
    [ItemNotNull]
    public List<Recipe> jobs = new List<Recipe>();

    [NonSerialized]
    [NotNull]
    protected List<GameObject> inputBoxes = new List<GameObject>();

    [NonSerialized]
    [NotNull]
    protected List<GameObject> outputBoxes = new List<GameObject>();

    [NotNull] private UnlockChecker unlockChecker;

    [Inject]
    [NotNull]
    public StockpileCollection outputStockpiles;

    [Inject]
    [NotNull]
    public StockpileCollection inputStockpiles;

    [NonSerialized]
    [NotNull]
    public List<Vector3> InputPositions = new List<Vector3>();

    [NonSerialized]
    [NotNull]
    public List<Vector3> OutputPositions = new List<Vector3>();

    [NonSerialized]
    [NotNull]
    public List<Tile> InputTiles = new List<Tile>();

    [NonSerialized]
    [NotNull]
    public List<Tile> OutputTiles = new List<Tile>();

    [NotNull] protected ObjectFactory objectFactory;
    [NotNull] private TransportJobFactory transportJobFactory;
    [Inject] [NotNull] protected InputUtil inputUtil;
    [NotNull] private DiContainer DiContainer;
    [NotNull] private TileEnumerator tileEnumerator;
    [NotNull] private ActorDirectController actorDirectController;
    [NotNull] private NextFrameManager nextFrameManager;
    [Inject] [NotNull] private PlayerSettings playerSettings;
    [Inject] [NotNull] private FactionUtil factionUtil;
    [Inject] [NotNull] private TagRepo tagRepo;

    /// <summary>
    /// Starts at 2; it is only stored and returned here, and CloneBuildingFrom copies it.
    /// </summary>
    public int priority = 2;
    /// <summary>
    /// Set to true whenever the object is serialized, so a loaded copy skips the single-recipe
    /// auto-select in Start and keeps its saved selection.
    /// </summary>
    public bool loadedFromSeri;

    /// <summary>
    /// Filled on the first InputSpots or OutputSpots call and never refreshed afterwards.
    /// </summary>
    private Vector3[] _InputSpots;
    private Vector3[] _OutputSpots;

    /// <summary>
    /// Index into job.outputs picked by the last weighted draw in CreateOutputs; RegisterProduction
    /// reads it right after that draw for recipes with probabilities.
    /// </summary>
    [NonSerialized] private int chosenOutputIndex;

    /// <summary>
    /// Save-time copies of jobs as recipe strings, of the effects' active flag and of both
    /// stockpile collections as JSON; OnBeforeSerialize fills them and OnAfterDeserialize reads
    /// them back.
    /// </summary>
    [SerializeField] private string[] _activeJobs;
    [SerializeField] private bool _effectsActive;

    [SerializeField] private string _outputstockpiles;
    [SerializeField] private string _inputstockpiles;

    public abstract Recipe CurrentRecipe();
    public abstract float CurrentCompletion();

    /// <summary>
    /// Copies services from the fast-path bundle, first making sure both stockpile collections
    /// exist so later code can enumerate them. A missing unlock checker or transport job factory
    /// throws before any field is set, and a missing input util throws partway through the
    /// assignments.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        if (inputStockpiles == null)
            inputStockpiles = new StockpileCollection();

        if (outputStockpiles == null)
            outputStockpiles = new StockpileCollection();

        if (injectionFastPath.unlockChecker == null)
            throw new NullReferenceException(nameof(injectionFastPath.unlockChecker));

        if (injectionFastPath.transportJobFactory == null)
            throw new NullReferenceException(nameof(injectionFastPath.transportJobFactory));

        actorDirectController = injectionFastPath.actorDirectController;
        inputUtil = injectionFastPath.inputUtil ?? throw new NullReferenceException(nameof(injectionFastPath.inputUtil));
        tileEnumerator = injectionFastPath.tileEnumerator;
        playerSettings = injectionFastPath.playerSettings;
        unlockChecker = injectionFastPath.unlockChecker;
        objectFactory = injectionFastPath.objectFactory;
        factionUtil = injectionFastPath.factionUtil;
        transportJobFactory = injectionFastPath.transportJobFactory;
        DiContainer = injectionFastPath.diContainer;
        nextFrameManager = injectionFastPath.nextFrameManager;
        tagRepo = injectionFastPath.tagRepo;
    }

    public int GetPriority() => priority;

    public void SetPriority(int val)
    {
        priority = val;
    }

    /// <summary>
    /// Returns every recipe of the type with the possible ones first; the boolean key puts true
    /// before false and keeps the type's order within each group.
    /// </summary>
    public IEnumerable<Recipe> GetPossibleRecipes()
        => type.recipes.OrderByDescending(IsRecipePossible);

    /// <summary>
    /// A recipe is possible when every distinct input is known to the tag repository or reported
    /// present by the unlock checker. Null gives false, and a recipe with no inputs gives true.
    /// </summary>
    public bool IsRecipePossible([CanBeNull] Recipe arg)
        => arg != null
           && arg
              .inputs.Distinct()
              .All(t => tagRepo.ItemExists(t) || unlockChecker.ObjectTypePresent(t));

    public bool IsRecipeActive([NotNull] Recipe o) => jobs.Contains(o);
    /// <summary>
    /// Propagation runs on every call, whatever the recipe's membership is afterwards, but it only
    /// changes filters while alt is held.
    /// </summary>
    public void ToggleRecipe([NotNull] Recipe o)
    {
        jobs.Toggle(o);
        PropagateToOutputs(o);
    }

    public IEnumerable<ObjectType> DeliveringTypes() => jobs.SelectMany(j => j.outputs).Distinct();

    public StockpileCollection InputStockpiles => inputStockpiles;

    public StockpileCollection OutputStockpiles => outputStockpiles;

    /// <summary>
    /// Adds every output of every propagated job to the type filter of each non-null output
    /// stockpile, with no alt or assist check and no test of what the filters already accept.
    /// </summary>
    public void PropagateToAllOutputs()
    {
        foreach (IGoodContainer stockpile in outputStockpiles.NotNull())
        foreach (Recipe job in PropagateJobs())
        {
            if (job == null) continue;
            foreach (ObjectType jobOutput in job.outputs)
                stockpile.GetTypeFilter()
                         .AddType(jobOutput);
        }
    }

    public void PropagateToOutputs([NotNull] IGoodContainer stockpile)
    {
        // Propagate only when alt is pressed or in assist mode
        if ((inputUtil?.alt() == true) || playerSettings.AssistMode)
        {
            // Unlike PropagateToAllOutputs, an output is added only when no output stockpile
            // accepts it yet, so an output type already routed somewhere is not added again.
            foreach (Recipe job in PropagateJobs())
            {
                if (job == null) continue;
                foreach (ObjectType jobOutput in job.outputs)
                    // If it doesn't exists anywhere
                    if (!outputStockpiles.Any(sp => sp.GetTypeFilter()
                                                      .AcceptsType(jobOutput)))
                        // Add it to type filter of this stockpile
                        stockpile
                           .GetTypeFilter()
                           .AddType(jobOutput);
            }
        }
    }

    /// <summary>
    /// The recipes whose outputs the propagation methods spread to stockpiles; subclasses can
    /// override this to change that set.
    /// </summary>
    [NotNull]
    protected virtual IEnumerable<Recipe> PropagateJobs() => jobs;

    /// <summary>
    /// Alt-only variant used by ToggleRecipe. For each output that no stockpile accepts yet, it
    /// adds the output to every output stockpile with at least one tile, skipping any that isn't a
    /// type filter owner.
    /// </summary>
    private void PropagateToOutputs([NotNull] Recipe job)
    {
        // Propagate only when alt is pressed
        if (inputUtil?.alt() == true)
            foreach (ObjectType jobOutput in job.outputs)
                // if the item doesn't exists anywhere
                if (!outputStockpiles.Any(sp => sp.GetTypeFilter()
                                                  .AcceptsType(jobOutput)))
                    foreach (IGoodContainer stockpile in outputStockpiles.Where(sp => sp != null
                                                                                      && sp.GetTiles().Any())
                                )
                        (stockpile as ITypeFilterOwner)?.GetTypeFilter().AddType(jobOutput);
    }

    /// <summary>
    /// Unity's overloaded equality makes this null once the component is destroyed, so callers get
    /// null rather than an exception.
    /// </summary>
    public Transform GetTransform()
        => this == null ? null : transform;

    [NotNull]
    private GameObject CreateInputBox(Vector3 t)
    {
        if (this == null)
            throw new NullReferenceException(nameof(AbstractWorkshopCC));
        return ExtGameObjectComponents.SetParent(objectFactory.Create("InputBox",
                                                      t.x,
                                                      t.z,
                                                      null,
                                                      0,
                                                      0,
                                                      -1,
                                                      Faction.Neutral,
                                                      true),
                                 gameObject,
                                 true);
    }

    public virtual void Start()
    {
        if (this == null)
            throw new NullReferenceException(nameof(AbstractWorkshopCC));
        if (transform == null)
            throw new NullReferenceException(nameof(transform));
        if (InputPositions == null)
            throw new NullReferenceException(nameof(InputPositions));
        if (OutputPositions == null)
            throw new NullReferenceException(nameof(OutputPositions));

        // Each local spot offset is rotated by the workshop's rotation and added to its position;
        // with a 90 degree turn about Y, offset (1,0,0) becomes position plus (0,0,-1).
        InputPositions.AddRange(type.InputSpots.Select(p => transform.position + transform.rotation * p));
        OutputPositions.AddRange(type.OutputSpots.Select(p => transform.position + transform.rotation * p));
        // Tiles are looked up from world x and z only, so spot height has no effect on which tile
        // is used.
        InputTiles = InputPositions.Select(p => TileManager.Get(in p.x, in p.z)).ToList();
        OutputTiles = OutputPositions.Select(p => TileManager.Get(in p.x, in p.z)).ToList();

        // Boxes are placed at InputPositions and OutputPositions, so this call must come after
        // those lists are filled.
        SpawnBoxes();

        if (DiContainer == null)
            throw new NullReferenceException(nameof(DiContainer));

        effects = DiContainer
                 .Instantiate<WorkshopEffects>()
                 .Init(this);

        // New workshops start with effects off.
        effects.StopProductionEffects();

        if (type == null)
            throw new NullReferenceException(nameof(type));
        if (type.recipes == null)
            throw new NullReferenceException(nameof(type.recipes));

        // A type with exactly one recipe gets it enabled automatically, except after loading, when
        // the saved selection is kept.
        if (type.recipes.Count() == 1 && !loadedFromSeri)
            jobs.Add(type.recipes.First());
    }

    private void SpawnBoxes()
    {
        // Each box is created by CreateInputBox at its world position; output boxes use the same
        // factory call.
        if (type.SpawnInputBoxes)
            inputBoxes.AddRange(InputPositions.Select(CreateInputBox));
        if (type.SpawnOutputBoxes)
            outputBoxes.AddRange(OutputPositions.Select(CreateInputBox));
    }

    [CanBeNull]
    public Actions.Task ExecuteProduction([CanBeNull]      ActorCC                actor,
                                          [NotNull]        Recipe                 job,
                                          [CanBeNull]      List<GameObject>       inputs,
                                          [CanBeNull]      List<Tile>             stockpilespots,
                                          [CanBeNull] out  List<GameObject> outputs)
    {
        if (this == null)
        {
            outputs = null;
            return null;
        }
        
        // Restores normal scale so any scale change made during production does not remain.
        if (transform != null)
            transform.localScale = Vector3.one;

        DestroyInputs(inputs);
        outputs = CreateOutputs(job);
        RegisterProduction(actor, job, outputs);

        effects.StopProductionEffects();

        foreach (GameObject go in outputs)
            signalBus.Fire(new Signal.SmokeCloudEvent(go.SafePosition(), 0f, "MineCloud"));

        if (stockpilespots != null)
        {
            this.Free(stockpilespots
                     );
            // Outputs with an ActorCC are left out of transport; if any exists, no job is
            // returned.
            if (outputs.None(o => o != null && o.GetComponent<ActorCC>() != null))
                return transportJobFactory.Create(stockpilespots
                                                , outputs
                                                , null
                                                 );
        }

        return null;
    }

    /// <summary>
    /// Registers each created object's type with the unlock checker and gives it the actor's
    /// faction, or the workshop's faction when there is no actor. The actor picks up the first
    /// object unless that object is itself an actor; an actor without CarryCC throws.
    /// </summary>
    private void RegisterProduction([CanBeNull] ActorCC        actor,
                                    [NotNull]   Recipe         job,
                                    [NotNull]   IEnumerable<GameObject> gos)
    {
        // Register new items
        for (int index = 0; index < gos.Count(); index++)
        {
            GameObject go = gos.ElementAt(index).NN("go");
            // With probabilities only one object exists, and its type is
            // job.outputs[chosenOutputIndex]. Otherwise the object index matches the output index,
            // so outputs [A,B] give objects for A, then B.
            ObjectType type = job.outputs[job.probabilities != null ? chosenOutputIndex : index].NN("type");
            unlockChecker.RegisterType(type, go);
            // This overrides the Player faction that CreateOutput set.
            go.SetFaction(actor != null ? actor.faction : faction);
            if (actor != null && index == 0)
            {
                CarryCC? carryCc = actor.GetComponent<CarryCC>();
                if (carryCc == null) throw new NullReferenceException(nameof(carryCc));
                if (!go.HasComponent<ActorCC>())
                {
                    carryCc.Pickup(go);
                }
            }
        }
    }

    void Update()
    {
        if (effects != null)
            effects.Update();
    }

    [NotNull]
    private List<GameObject> CreateOutputs([NotNull] Recipe job)
    {
        List<GameObject> gosout = new List<GameObject>();
        if (job.probabilities != null)
        {
            // pick one output from probability range
            float probsum = job.probabilities.Sum(p => p);
            // Weighted pick: with probabilities [1,3], probsum is 4; r = 2.5 passes probcum 1 and
            // stops at probcum 4, picking index 1. If no bound exceeds r, index 0 is kept.
            float r = UnityEngine.Random.value * probsum;
            float probcum = 0;
            int chosenoutput = 0;
            for (int index = 0; index < job.outputs.Length; index++)
            {
                probcum += job.probabilities[index];
                if (r < probcum)
                {
                    chosenoutput = index;
                    break;
                }
            }

            chosenOutputIndex = chosenoutput;
            if (chosenoutput >= job.outputs.Length)
                Debug.LogException(new Exception($"Invalid output index " +
                                                 $"chosenoutput = {chosenoutput}  " +
                                                 $"r = {r}  " +
                                                 $"probcum = {probcum}  " +
                                                 $"probsum = {probsum}"));
            else
                gosout.Add(CreateOutput(0, job.outputs[chosenoutput]));
        }
        else
            for (int index = 0; index < job.outputs.Length; index++)
                gosout.Add(CreateOutput(index, job.outputs[index].NN("?")));

        return gosout;
    }

    [NotNull]
    private GameObject CreateOutput(int i, [NotNull] ObjectType jobOutput)
    {
        Vector3 pos = OutputSpots()[i % OutputSpots().Length];
        GameObject go = objectFactory.Create(jobOutput, TileManager.Get(in pos));
        go.SetFaction(Faction.Player);
        if (go.transform != null)
            go.transform.position += pos.y * Vector3.up;
        ActorCC actorcc = go.GetComponent<ActorCC>();
        FactionUtil _ = factionUtil;
        if (actorcc != null)
        {
            Faction __ = Faction.Player;
            _.All(in __).Add(actorcc);
            actorcc.Activate();
            if (go.HasComponent<CombatRobotCC>() || go.HasComponent<RobotCC>())
            {
                Tile? target = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(gameObject, 30);
                if (target != null)
                {
                    actorDirectController.SetDirectMove(actorcc, target);
                }
            }
        }

        if (go == null)
            throw new NullReferenceException(nameof(go));

        return go;
    }

    private void DestroyInputs([CanBeNull] List<GameObject> inputs)
    {
        if (inputs != null)
            foreach (GameObject i in inputs)
                objectDestroyer.Destroy(i, true);
    }

    /// <summary>
    /// Spot positions in world space, capped at ten, computed once and cached; later movement of
    /// the workshop is not reflected.
    /// </summary>
    [NotNull]
    public Vector3[] InputSpots() => _InputSpots ??= GetSpots(type.InputSpots)
       .Take(10)
       .ToArray();

    [NotNull]
    public Vector3[] OutputSpots() => _OutputSpots ??= GetSpots(type.OutputSpots)
       .Take(10)
       .ToArray();

    [NotNull]
    private IEnumerable<Vector3> GetSpots([CanBeNull] Vector3[]    spots)
    {
        if (this == null) throw new NullReferenceException(nameof(AbstractWorkshopCC));
        if (transform == null) throw new NullReferenceException(nameof(transform));
        if (spots != null)
            foreach (Vector3 p in spots)
                yield return transform.position + (transform.localRotation * p);
        else
            yield return transform.position;
    }


    public void OnFinalize()
    {
        if (effects != null)
            effects.StopProductionEffects();
    }

    /// <summary>
    /// True when every output has a non-null stockpile with tiles whose filter accepts it; a recipe
    /// with no outputs gives true.
    /// </summary>
    protected bool OutputStockpilesAcceptAllOutputs([NotNull] Recipe j)
        => j.outputs.All(o => outputStockpiles
                             .Any(sp => sp != null
                                        && sp.GetTiles().Any()
                                        && sp.GetTypeFilter()
                                             .AcceptsType(o)));

    /// <summary>
    /// Checks run in order and the first match wins: destroyed object, busy, no active recipe,
    /// under construction, otherwise idle. The boolean is true only in the destroyed and no-product
    /// cases.
    /// </summary>
    public override (bool, string) Warning()
    {
        if (this == null || gameObject == null) return (true, "?");
        if (jobs == null) throw new NullReferenceException(nameof(jobs));
        if (outputStockpiles == null) throw new NullReferenceException(nameof(outputStockpiles));

        if (!gameObject.Available() || !this.Available())
            return (false, "Workshop.Status.Busy");

        if (!jobs.Any())
            return (true, "Workshop.Status.NoProduct");


        if (BeingBuilt())
            return (false, "Workshop.Status.UnderConstruction");

        return (false, "Workshop.Status.Idle");
    }

    /// <summary>
    /// Replaces jobs and priority with the source's values, but appends the source's stockpile
    /// entries without clearing this workshop's stockpile collections first.
    /// </summary>
    public void CloneBuildingFrom([NotNull] GameObject _from)
    {
        AbstractWorkshopCC other = _from.GetComponentNotNull<AbstractWorkshopCC>();
        jobs.Clear();
        jobs.AddRange(other.jobs);
        priority = other.GetPriority();
        foreach (IGoodContainer fromInputStockpile in other.inputStockpiles)
            inputStockpiles.Add(fromInputStockpile);
        foreach (IGoodContainer fromOutputStockpile in other.outputStockpiles)
            outputStockpiles.Add(fromOutputStockpile);
    }

    /// <summary>
    /// Marks the object as serialized and stores both stockpile collections as JSON, the effects
    /// flag when effects exist, and the active recipes as strings, skipping recipes whose outputs
    /// are null.
    /// </summary>
    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        loadedFromSeri = true;
        _outputstockpiles = JsonUtility.ToJson(outputStockpiles);
        _inputstockpiles = JsonUtility.ToJson(inputStockpiles);

        if (effects != null)
            _effectsActive = effects.active;

        _activeJobs = jobs
                     .Where(j => j.outputs != null)
                     .Select(j => j.ToString())
                     .ToArray();
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        // Each stockpile collection is restored only when its saved JSON is non-empty; otherwise
        // the current collection stays.
        if (!string.IsNullOrEmpty(_outputstockpiles))
            outputStockpiles = JsonUtility.FromJson<StockpileCollection>(_outputstockpiles)
                                 .NN("outputstockpiles");

        if (!string.IsNullOrEmpty(_inputstockpiles))
            inputStockpiles = JsonUtility.FromJson<StockpileCollection>(_inputstockpiles)
                                 .NN("inputstockpiles");

        if (_activeJobs != null)
        {
            if (type == null)
                throw new NullReferenceException(nameof(type));
            if (type.recipes == null)
                throw new NullReferenceException(nameof(type.recipes));

            jobs.Clear();
            foreach (string j in _activeJobs)
            {
                // Recipes are matched first by their string form and then by the name of their
                // first output; entries with no match are logged and dropped.
                Recipe? found = type.recipes.FirstOrDefault(r => r != null && r.ToString() == j);
                found ??= type.recipes.FirstOrDefault(r => r != null && r.outputs[0].name == j);
                if (found != null)
                    jobs.Add(found);
                else
                    Debug.LogWarning(new Exception("Recipe not found: " + j));
            }
        }


        // Effects state is applied one frame later; if effects still hasn't been created by then,
        // nothing is applied.
        nextFrameManager.Register(() =>
                                  {
                                      if (effects != null)
                                      {
                                          if (_effectsActive)
                                              effects.StartProductionEffects();
                                          else
                                              effects.StopProductionEffects();
                                      }
                                  });
    }
}
