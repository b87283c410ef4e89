/*
 * Overhead conveyor pieces act as nodes of a graph whose edges are the other pieces within reach.
 * Start queues next-frame tasks that rebuild the neighbour list and choose a model variant and
 * rotation from the four-way look. Each piece subscribes to the OverheadConveyorBuilt signal and
 * also fires it, so each subscribed piece queues a new neighbour scan whenever a piece is built.
 * Station pieces poll once a second for items on their tile and give them to the single cart of
 * their network, aimed at a linked station with an empty tile. Linked stations are saved as
 * strings and restored on delayed deserialization.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class OverheadConveyorCC : BuildingCC<OverheadConveyorInfo>, GraphNode<OverheadConveyorCC>, IArrowCreator, IInitializable, System.IDisposable, IDeconstructable
{
    /// <summary>
    /// Rebuilt by UpdateConnections and returned by GetConnectedNodes as this node's edges.
    /// </summary>
    [NotNull] public readonly List<OverheadConveyorCC> connectedNodes = new List<OverheadConveyorCC>();
    /// <summary>
    /// Targets for cart jobs and arrows; entries can be null and are filtered out wherever they are
    /// read.
    /// </summary>
    [NotNull] public readonly List<OverheadConveyorCC> linkedStations = new List<OverheadConveyorCC>();
    [NotNull] private OverheadConveyorNetworkManager networkManager;
    [NotNull] private OverheadConveyorCartSpawner cartSpawner;
    /// <summary>
    /// Injected list that supplies the neighbour candidates; Start treats null here as not yet
    /// injected.
    /// </summary>
    [NotNull, ItemNotNull] private List<OverheadConveyorCC> nodes;
    [NotNull, ItemNotNull] private List<OverheadConveyorCartCC> carts;
    [NotNull] private FourWayLookProcessorOC lookProcessor;
    [NotNull] private ModelInfo modelInfo;
    [NotNull] private EverySecondManager everySecond;
    [NotNull] private VoxelModel voxelModel;
    [NotNull] private NextFrameManager nextFrameManager;

    [NotNull] public Tile tile;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        // Fails during injection if the manager is missing, instead of at the first network
        // lookup.
        if (injectionFastPath.overheadConveyorNetworkManager == null) throw new System.NullReferenceException("injectionFastPath.overheadConveyorNetworkManager");
        networkManager = injectionFastPath.overheadConveyorNetworkManager;

        if (injectionFastPath.overheadConveyorCartSpawner == null) throw new System.NullReferenceException("injectionFastPath.overheadConveyorCartSpawner");
        cartSpawner = injectionFastPath.overheadConveyorCartSpawner;

        nodes = injectionFastPath.overheadConveyorNodes;
        carts = injectionFastPath.overheadConveyorCarts;
        lookProcessor = injectionFastPath.overheadConveyorLookProcessor;
        modelInfo = injectionFastPath.ModelInfo(this);
        everySecond = injectionFastPath.everySecondManager;
        voxelModel = injectionFastPath.VoxelModel(this);
        nextFrameManager = injectionFastPath.nextFrameManager;

        tile = TileManager.GetNotNull(this);
    }

    /// <summary>
    /// The network manager recomputes this on every access; nothing is cached here.
    /// </summary>
    [NotNull]
    private List<GraphNode<OverheadConveyorCC>> Network => networkManager.GetNetwork(this);

    [NotNull]
    public OverheadConveyorCartCC Cart
    {
        get
        {
            // The spawner check runs before the lookup. Single throws unless exactly one cart's
            // conveyor lies in this network, and Network is recomputed for each cart tested.
            cartSpawner.Check();
            return carts.Single(c => Network.Contains(c.Conveyor)).NN("?");
        }
    }

    [SerializeField, UsedImplicitly] private List<string> _linkedStations;

    void Start()
    {
        if (nodes == null) this.Inject();
        Initialize(); // nothing else calls it on a built piece

        if (type.Station) everySecond.Register(CheckForJobs, gameObject, "OCCCheckForJobs");

        // Both updates wait for the next frame and are not run inside Start.
        nextFrameManager.Register(UpdateConnections);
        nextFrameManager.Register(UpdateModel);

        // Initialize has already subscribed this piece, so the signal also queues its own
        // neighbour scan along with those of the other subscribed pieces.
        signalBus.Fire<Signal.OverheadConveyorBuilt>();
    }

    private void CheckNextFrame()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so
        // destroyed pieces queue nothing.
        if (this != null) nextFrameManager.Register(UpdateConnections);
    }

    private void UpdateModel()
    {
        if (this == null) return;

        FourWayLookProcessor<OverheadConveyorCC>.Look look = lookProcessor.GetLook(this);
        // Uses the last prefab listed for the look's variant.
        VoxTemplate pf = modelInfo.GetPrefabs(look.var).Last().NN("pf");

        if (transform != null) transform.NN("transform").localRotation = Quaternion.Euler(0, look.rot, 0);

        voxelModel.Apply(pf, modelInfo.MaterialID);
    }

    private void UpdateConnections()
    {
        if (this == null) return;
        connectedNodes.Clear();
        // Neighbours are pieces whose Ext.Dist2 value to this one is at most 1.10, excluding
        // itself.
        connectedNodes.AddRange(nodes.Where(n => Ext.Dist2(n, this) <= 1.10f && n != this));
    }

    private void CheckForJobs()
    {
        // For each available item, each non-null linked station with an empty, available tile is
        // tried. Where is lazy, so the cart's job is checked again for each target, and only the
        // first pair that finds the cart idle assigns a job.
        foreach (GameObject item in tile.itemsOnTile.AvailableElementsForConveyorsAndInserters())
            foreach (OverheadConveyorCC target in linkedStations.Where(s => s != null && !s.tile.itemsOnTile.Any() && s.Available()).Where(target => Cart.job == null))
                Cart.SetJob(item, this, target);
    }

    public void OnCreateArrows([NotNull] ArrowManager am)
    {
        // Draws an arrow from this piece to each linked station, both points raised 1.75 units.
        if (this != null && transform != null)
            foreach (OverheadConveyorCC b in linkedStations.Where(e => e != null))
                am.CreateArrow(transform, this.SafePosition() + Vector3.up * 1.75f, b.SafePosition() + Vector3.up * 1.75f, am.CSettlerActiveTask);
    }

    public IEnumerable<GraphNode<OverheadConveyorCC>> GetConnectedNodes()
    {
        return connectedNodes;
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        // References are stored as strings; OnDelayedDeserialize turns them back into pieces.
        SerializationUtil.MonoBehaviourListToString(linkedStations, ref _linkedStations);
    }

    public override void OnDelayedDeserialize()
    {
        _linkedStations.StringToMonoBehaviourList(linkedStations);
    }


    public void Initialize()
    {
        // Paired with Dispose, which removes the same handler with TryUnsubscribe.
        signalBus.Subscribe<Signal.OverheadConveyorBuilt>(CheckNextFrame);
    }


    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.OverheadConveyorBuilt>(CheckNextFrame);
    }
}
