/*
 * Moves one item at a time from an input tile to an output tile, while the motion and state
 * machine live in the InserterProcess field. Update advances that process each frame. Start
 * resolves both tiles from the type's spots rotated by the building and registers with the input
 * tile. It also queues creation of the arm parts for the next frame and caches the belt on the
 * input tile and the track on the output tile; the signals subscribed in Initialize refresh those
 * caches. The process calls GoodToPickup, PickUp and CanDropOff to choose and carry out transfers,
 * and on load OnDelayedDeserialize rebuilds the tiles and reservations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[System.Serializable]
public class InserterCC : BuildingCC<InserterInfo>, IInitializable, IDisposable, IDeconstructable, IDisableableBuilding
{
    
    /// <summary>
    /// Holds the arm's mode, angle, curves and carried item; this one instance is reused across
    /// loads because OnAfterDeserialize overwrites it in place.
    /// </summary>
    [JetBrains.Annotations.NotNullAttribute]
    public InserterProcess process = new InserterProcess();
    /// <summary>
    /// Flipped by ToggleBuildingEnabled; while false, the process returns from OnTargetReached
    /// without queueing a new job.
    /// </summary>
    public bool buildingActive = true;
    /// <summary>
    /// Not serialized; set in Start and again in OnDelayedDeserialize from the type's spots.
    /// </summary>
    [System.NonSerialized, NotNull] public Tile InputTile;
    [System.NonSerialized, NotNull] public Tile OutputTile;
    /// <summary>
    /// Track found on the output tile, if any; when set, CanDropOff answers only from the wagon on
    /// it. Saved through _OutputTrack.
    /// </summary>
    private TrackCC OutputTrack;
    /// <summary>
    /// First conveyor belt on the input tile; the process reserves its next pickup while idle.
    /// </summary>
    public ConveyorBeltCC inputConveyorBelt;
    
    /// <summary>
    /// Pivot containers created by InserterPartFactory; UpdateAngle rotates them.
    /// </summary>
    public GameObject part1Cont;
    public GameObject part2Cont;

    [NotNull] private InserterPartFactory partFactory;
    [NotNull] private List<TrainWagonCC> trainWagonCollection;
    [NotNull] private NextFrameManager nextFrameManager;
    [CanBeNull] private LogisticsJobManager logisticsJobManager;
    [CanBeNull] private WorldController worldController;
    
    /// <summary>
    /// Copies shared services from the fast-path container; logisticsJobManager and worldController
    /// may remain null, and the code checks for that where they are used.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        base.InjectFrom(injectionFastPath);
        this.partFactory = injectionFastPath.partFactory;
        this.trainWagonCollection = injectionFastPath.trainWagonCollection;
        this.nextFrameManager = injectionFastPath.nextFrameManager;
        this.worldController = injectionFastPath.worldController;
        this.logisticsJobManager = injectionFastPath.logisticsJobManager;
    }

    [NotNull]
    private Tile ToTile(Vector3 v) {
        if (this == null) {
            throw new NullReferenceException("this");
        }

        if (transform == null) {
            throw new ArgumentNullException(nameof(transform));
        }

        if (gameObject == null) {
            throw new NullReferenceException(nameof(gameObject));
        }

        return TileManager.GetNotNull(gameObject, transform.rotation * v);
    }

    /// <summary>
    /// If a visible item is in the arm when disabled, it is handed as a drop to the tile the
    /// inserter stands on.
    /// </summary>
    private void OnDisable()
    {
        if (process.transporting != null && process.transporting.activeSelf)
        {
            TileManager.Get(this)?.ProcessDrop(process.transporting, null);   
        }
    }

    public virtual void Start() {
        InputTile = ToTile(type.InputSpot);
        InputTile?.RegisterInserter(this);

        OutputTile = ToTile(type.OutputSpot);
        
        // Part objects are built one frame later; the lambda checks this for null because the
        // inserter may be destroyed in the meantime.
        nextFrameManager.Register(() => {
            if (this != null)
            {
                partFactory.CreatePartObjects(this);
            }
        });
        
        // Both lookups read InputTile and OutputTile, so they must run after the two ToTile calls
        // above.
        AssignBelt();
        OnTrackRepoChanged();
    }

    private void OnConveyorRepoChanged([NotNull] Signal.ConveyorBeltBuilt b)
    {
        // Only a belt with Dist2 below 5 triggers a new lookup of the input tile.
        if (b.belt != null && b.belt.gameObject != null && this != null 
                           && b.belt.Dist2(this) < 5f)
            AssignBelt();
    }

    private void AssignBelt() {
        // Null when the input tile holds no ConveyorBeltCC.
        inputConveyorBelt = InputTile.stuffOnTile.FirstComponent<ConveyorBeltCC>();
    }

    /// <summary>
    /// Runs once from Start and again on every TrackCountChanged signal.
    /// </summary>
    private void OnTrackRepoChanged() {
        if (this != null) {
            OutputTrack = OutputTile.stuffOnTile.FirstComponent<TrackCC>();
        }
    }

    private void Update() {
        // The process only runs when no world controller was injected or it reports IsFinished.
        if (worldController == null || worldController.IsFinished) {
            this.process.Update(this);
        }
    }

    /// <summary>
    /// Records the angle and poses the pivots about X: part1 at -angle and part2 at 180 + 1.5 ×
    /// angle, so angle 20 gives -20 and 210 degrees. Each missing piece ends the call early, so
    /// calls before the parts exist only record the angle.
    /// </summary>
    public void UpdateAngle(float angle) {
        if (this == null || gameObject == null || process == null) {
            return;
        }
        
        process.currentAngle = angle;
        if (part1Cont == null) return;
        var part1ContTransform = part1Cont.transform;
        if (part1ContTransform == null) return;
        part1ContTransform.localRotation = Quaternion.Euler(-angle, 0, 0);
        if (part2Cont == null) return;
        var part2ContTransform = part2Cont.transform;
        if (part2ContTransform == null) return;
        part2ContTransform.localRotation = Quaternion.Euler(180 + 1.5f * angle ,0, 0);
    }

    public bool CanDropOff([NotNull] ObjectType otype, [CanBeNull] GameObject transporting) {
        if (otype == null) {
            throw new ArgumentNullException(nameof(otype));
        }

        Tile ot = OutputTile;

        if (ot == null) {
            throw new NullReferenceException(nameof(ot));
        }
        
        // A tile reserved by this inserter still counts as open.
        if (!ot.Available() && ot.ReservedBy<Tile>() != this)
            return false;

        if (ot.building != null)
        {
            MonoBehaviour mb = ot.building.GetComponent<IBuilding>() as MonoBehaviour;
            if (mb != null && !mb.enabled)
                return false;
        }

        var belt = ot.belt;
        if (belt != null)
        {
            var conv = belt.GetComponentNotNull<ConveyorBeltCC>();
            // Refuses while any belt feeding the output belt has an item on an out slot whose next
            // belt is this one.
            if (conv.ins.Any(i => i.previousBelt != null && i.previousBelt.outs.Any(o => o.nextBelt == conv && o.objectOnBelt != null)))
                return false;
        }
        
        if (!ot.SubTileLow.Available())
            return false;

        // With a track on the output tile only the wagon decides: no wagon, or one that cannot
        // load, gives false, and the workshop and capacity checks are skipped.
        if (OutputTrack != null) return OutputTrack.WagonOnTrack()?.CanLoad() ?? false;
            
        // A workshop taking input from the output tile accepts only while that tile holds no
        // items; otherwise the tile's capacity for this object type decides.
        foreach (var entry in ot.stuffOnTile.Select(s => s.GetComponent<AutomaticWorkshopCC>()).NotNull()) {
            if (entry.InputPositions.Contains(OutputTile) && !OutputTile.itemsOnTile.Any()) {
                return true;
            }
        }

        return OutputTile.CanTakeOneMoreOf(otype);
    }

    /// <summary>
    /// Makes the item visible, unloads it if its parent is a train wagon, removes it from the input
    /// tile and from the tile it currently sits on, and then records it as carried.
    /// </summary>
    public void PickUp([NotNull] GameObject __toPickUp) {
        if (__toPickUp == null) {
            throw new NullReferenceException("_toPickUp");
        }
        VisibilityUpdater.MakeVisible(__toPickUp);
        if (__toPickUp.transform != null && __toPickUp.transform.parent != null) {
            var trainWagonCC = __toPickUp.transform.parent.gameObject.GetComponent<TrainWagonCC>();

            if (trainWagonCC != null) {
                trainWagonCC.UnloadCargo();
            }
        }
        InputTile.ProcessPickup(__toPickUp);
        TileManager.GetNotNull(__toPickUp).ProcessPickup(__toPickUp);

        process.transporting = __toPickUp;
    }

    [CanBeNull]
    public GameObject GoodToPickup() {
        // Prefers a job-matching item on the input tile; otherwise takes the cargo of a wagon on
        // the input tile whose locomotive speed magnitude is below 0.001. Null if neither exists.
        GameObject goodToPickup = this.ItemsWeAreInterestedIn().FirstOrDefault() 
                                  ?? this.trainWagonCollection.FirstOrDefault(x => x != null && TileManager.Get(x) == this.InputTile &&
                                                                              x.train != null && x.train.locomotive != null && Math.Abs(x.train.locomotive.speed) < 1e-3f)?.cargo;
        return goodToPickup;
    }

    [NotNull]
    protected virtual IEnumerable<GameObject> ItemsWeAreInterestedIn() {
        // Yields an empty sequence when there is no input tile.
        return InputTile?.itemsOnTile.AvailableElementsForConveyorsAndInserters().Where(this.MatchesLogisticsJob) ?? new GameObject[]{};
    }

    /// <summary>
    /// Rejects the item only when its logistics job has a first segment whose destination is not
    /// among the clients connected to the output tile; no manager, job or segment means accept.
    /// </summary>
    public bool MatchesLogisticsJob([NotNull] GameObject item) {
        if (this.logisticsJobManager == null) {
            return true;
        }

        var job = this.logisticsJobManager.GetJobForItem(item);
        if (job == null) {
            return true;
        }

        var nextSegment = job.FirstSegment;
        if (nextSegment == null) {
            return true;
        }

        return this.logisticsJobManager.logisticsConveyorConnectionFinder.ConnectedLogisticsClients(this.OutputTile).Contains(nextSegment.to);
    }


    private void OnDestroy() {
        if (process != null) {
            var transporting = process.transporting;
            // Releases the carried item's reservation before the inserter goes away.
            if (transporting != null && transporting.HasMeta())
            {
                this.Free(transporting);
                var tile = transporting.GetTile();
                if (tile != null && !tile.itemsOnTile.Contains(transporting)) {
                    // we just had the item in hands. So its position is on us.
                    // Therefore we need to pretend player dropped it otherwise it will stay as an orphan.
                    tile.ProcessDrop(transporting); 
                }
            }
        }

        // Undoes the RegisterInserter call made in Start.
        if (this != null && InputTile != null)
        {
            InputTile.UnregisterInserter(this);
        }
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        // The process goes into _Process as JSON and the output track into _OutputTrack as a
        // string; both are read back when loading.
        _Process = JsonUtility.ToJson(process);
        SerializationUtil.MonoBehaviourToString(OutputTrack, ref _OutputTrack);
    }

    public override void OnAfterDeserialize() {
        JsonUtility.FromJsonOverwrite(_Process, process); // overwrite to avoid recreation of the class
        base.OnAfterDeserialize();
    }

    [SerializeField]
    private string _OutputTrack;

    [SerializeField]
    private string _Process;

    public override void OnDelayedDeserialize()
    {
        // Rebuilds the tiles, then reserves the carried item and repeats PickUp so it is again
        // removed from its tiles and held.
        this.InputTile = ToTile(type.InputSpot);
        this.OutputTile = ToTile(type.OutputSpot);
        if (process.transporting != null) {
            this.ReserveSafe(process.transporting);
            PickUp(process.transporting);
        }

        // A drop in progress at save time needs the output tile reserved again.
        if (process.mode == InserterProcess.Mode.TransportToDropoff) {
            this.ReserveSafe(OutputTile);
        }

        SerializationUtil.StringToMonoBehaviour(_OutputTrack, ref OutputTrack);
    }

    public void Initialize() {
        // Dispose uses TryUnsubscribe, so it does not throw if these subscriptions were never
        // made.
        this.signalBus.Subscribe<Signal.ConveyorBeltBuilt>(OnConveyorRepoChanged);
        this.signalBus.Subscribe<Signal.TrackCountChanged>(this.OnTrackRepoChanged);
    }

    public void Dispose() {
        this.signalBus.TryUnsubscribe<Signal.ConveyorBeltBuilt>(this.OnConveyorRepoChanged);
        this.signalBus.TryUnsubscribe<Signal.TrackCountChanged>(this.OnTrackRepoChanged);
    }

    public void ToggleBuildingEnabled()
    {
        this.buildingActive = !this.buildingActive;
    }

    public bool IsBuildingEnabled()
    {
        return this.buildingActive;
    }
}
