/*
 * Runs a crane that moves items between entry hoppers, the building's storage tiles and exit
 * hoppers, as the abstract base for picker buildings. Injection stores the shared services,
 * creates the storage, defers its setup by one frame, builds the hopper collection around that
 * storage and starts a once-per-second job generator. OnFinalize spawns the crane and registers
 * the hoppers already on storage tiles. After that, Update moves the crane each frame and finishes
 * the current job when the crane arrives. Subclasses choose what to move through CreateJob, and
 * the exit, entry and relay helpers can build those jobs. Save and load turn the hoppers, the
 * current job and the carried good into strings and rebuild them in OnAfterDeserialize and
 * OnDelayedDeserialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Serializable]
public abstract class PickerCC<T> : BuildingCC<T>, IPicker, IHopperCollectionOwner, IDisposable, IFinalizationCallbackReceiver, IDeconstructable where T : PickerInfo
{
    /// <summary>
    /// Created in OnFinalize only when type.SpawnCrane is set, so it can stay null, and every job
    /// path checks it first.
    /// </summary>
    [NonSerialized] public DepotCrane crane;
    /// <summary>
    /// There is at most one job at a time: GenerateNewJob only creates a job while this is null,
    /// and Update clears it once the job reports IsFinished.
    /// </summary>
    [NonSerialized] public Depot.AbstractCraneJob currentJob;
    [NonSerialized] [NotNull] public DepotHopperCollection hoppers;

    [NonSerialized] [NotNull] public DepotStorage storage;

    /// <summary>
    /// Set at the end of OnFinalize.
    /// </summary>
    protected bool built;

    [NotNull] private DiContainer diContainer;
    [NotNull] private EverySecondManager everySecondManager;
    [NotNull] private LogisticsJobManager logisticsJobManager;
    [NotNull] private LogisticsConveyorConnectionFinder logisticsConveyorConnectionFinder;

    /// <summary>
    /// When true, GenerateExitJob also considers items reserved by a LogisticsJob, and
    /// TransportByFootInbetweenSimilarTypes returns false.
    /// </summary>
    public bool conveyorLogisticsMode;

    public bool GetConveyorLogistics()
    {
        return conveyorLogisticsMode;
    }

    public void SetConveyorLogistics(bool b)
    {
        conveyorLogisticsMode = b;
    }

    /// <summary>
    /// The string copies exist because the runtime references above are NonSerialized; they are
    /// filled in OnBeforeSerialize and read back after loading.
    /// </summary>
    [UnityEngine.SerializeField] [UsedImplicitly] private string _currentJob;
    [UnityEngine.SerializeField] [UsedImplicitly] private string _currentJobType;
    [UnityEngine.SerializeField] [UsedImplicitly] private string _currentgood;
    [UnityEngine.SerializeField] [UsedImplicitly] private string _hoppers;

    public virtual bool TransportByFootInbetweenSimilarTypes()
    {
        return !conveyorLogisticsMode;
    }

    public virtual bool CanUseConveyorLogisticsMode()
    {
        return true;
    }

    /// <summary>
    /// The services must be assigned before Init2 runs, because Init2 uses diContainer and
    /// everySecondManager. A missing connection finder throws here instead of failing later in
    /// GenerateExitJob.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        diContainer = injectionFastPath.diContainer;
        everySecondManager = injectionFastPath.everySecondManager;
        logisticsJobManager = injectionFastPath.logisticsJobManager;
        logisticsConveyorConnectionFinder = injectionFastPath.logisticsConveyorConnectionFinder ?? throw new Exception("logisticsConveyorConnectionFinder");

        storage = new DepotStorage();
        Init2(injectionFastPath.nextFrameManager);
    }

    protected abstract Depot.AbstractCraneJob CreateJob();

    /// <summary>
    /// The crane's lifetime is tied to this component.
    /// </summary>
    private void OnDestroy()
    {
        if (crane != null) crane.Destroy();
    }

    /// <summary>
    /// Hook for subclasses, called one frame after injection once storage.Init has run.
    /// </summary>
    public virtual void OnLateInitStorage([NotNull] DepotStorage depotStorage)
    {
    }


    /// <summary>
    /// Storage setup waits until the next frame, and the this != null check skips it if the
    /// component was destroyed before then. The hopper collection is built right away with the same
    /// storage instance, so it shares the storage before Init has run.
    /// </summary>
    private void Init2([NotNull] NextFrameManager nextFrameManager)
    {
        nextFrameManager.Register(() =>
        {
            if (this != null)
            {
                if (gameObject == null) throw new NullReferenceException("gameObject");
                storage.Init(gameObject, type.StorageTiles);
                OnLateInitStorage(storage);
            }
        });

        hoppers = diContainer.InstantiateParams<DepotHopperCollection>(storage);

        // Dispose unregisters with the same method, object and label.
        everySecondManager.Register(GenerateNewJob, gameObject, "Generate picker job");
    }


    public void RegisterHopper(AbstractHopper hopper)
    {
        if (hopper == null) throw new ArgumentNullException("hopper");
        hoppers.RegisterHopper(hopper);
    }

    public void UnregisterHopper(AbstractHopper hopper)
    {
        if (hopper == null) throw new ArgumentNullException("hopper");
        hoppers.UnregisterHopper(hopper);
    }

    /// <summary>
    /// Runs when the building is completed. The crane is only created if none exists, and a job
    /// restored from a save gets this crane attached. Renderers are switched on, and hoppers
    /// already standing on storage tiles are registered.
    /// </summary>
    public virtual void OnFinalize()
    {
        if (this == null) throw new NullReferenceException("this");
        if (crane == null && type.SpawnCrane) crane = diContainer.InstantiateParams<DepotCrane>(this, gameObject, type);
        if (crane != null && currentJob != null) currentJob.crane = crane;
        if (crane != null) crane.arrange = type.ArrangeOnPickup;
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>()) if (mr != null) mr.enabled = true;
        
        hoppers.RegisterExistingHoppers(storage.allTiles);

        built = true;
    }

    /// <summary>
    /// Polled every second. No job is made without a crane or while one is running. If CreateJob
    /// returns null, it is simply tried again on the next tick.
    /// </summary>
    private void GenerateNewJob()
    {
        if (this != null && crane.IsNotNull() && currentJob == null)
        {
            currentJob = CreateJob();
            if (currentJob != null && crane.IsNotNull()) crane.MoveToTarget(currentJob.GetTarget(), 90f);
        }
    }

    /// <summary>
    /// On each arrival the job's OnFinish runs, but the job is only dropped once IsFinished is
    /// true. A job that needs more legs stays current and gets a new target from its own OnFinish.
    /// </summary>
    protected void Update()
    {
        if (crane != null)
        {
            crane.Move();
            if (currentJob != null)
            {
                crane.hook.heightBias = currentJob.GetHeightBias();
                if (crane.arrivedAtTarget)
                {
                    currentJob.crane = crane;
                    currentJob.OnFinish();
                    if (currentJob.IsFinished()) currentJob = null;
                }
            }
        }
    }

    /// <summary>
    /// Scans stored items that are free or already held by a crane transport job, plus items held
    /// by logistics jobs in conveyor mode. Items on hopper tiles are skipped. Empty, enabled exit
    /// hoppers are taken in ascending priority order.
    /// </summary>
    [CanBeNull]
    protected virtual Depot.DepotCraneTransportJob GenerateExitJob(float startbias = 0, float endbias = 0)
    {
        if (crane == null) return null;
        foreach (GameObject item in storage.StoredItems().Where(i => i != null && (i.Available() || i.ReservedBy() is Depot.DepotCraneTransportJob) || conveyorLogisticsMode && i.ReservedBy() is LogisticsJob))
        {
            if (item == null) continue;
            Tile t = item.GetTile();
            if (t == null) continue;
            if (t.hopper != null) continue;

            LogisticsJob job = logisticsJobManager.GetJobForItem(item);

            if (job != null && !job.JobInvalid())
            {
                // A valid job with no first segment ends the whole search, not just this item.
                LogisticsJobSegment segment = job.FirstSegment;
                if (segment == null) return null;

                // For an item with a logistics job, the hopper's conveyor connections must reach
                // the segment's destination.
                ExitHopperCC firstOrDefault = hoppers.ExitHoppers.Where(h => h != null && h.enabled).OrderBy(h => h.priority).Where(h => !h.gameObject.GetTileNotNull().itemsOnTile.Any() && logisticsConveyorConnectionFinder.ConnectedLogisticsClients(h.GetTileNotNull()).Contains(segment.to)).FirstOrDefault();
                if (firstOrDefault != null)
                {
                    Tile tile = firstOrDefault.GetTileNotNull();
                    // An occupied hopper tile skips only this item; later items may still match.
                    if (!tile.Available()) continue;
                    // If the segment fails to begin, the whole logistics job is cancelled and no
                    // crane job is made this tick.
                    if (!segment.Begin())
                    {
                        logisticsJobManager.CancelJob(segment.job);
                        return null;
                    }

                    if (segment.targettile == null) throw new ArgumentNullException("segmentTargettile");

                    // The reservation moves over: the crane reservation and the logistics job's
                    // hold on its item are freed, and the segment is marked reserved so the new
                    // crane job can take the item.
                    if (item.ReservedBy() is Depot.DepotCraneTransportJob) this.Free(item);
                    segment.job.Free(segment.job.item);
                    segment.reserved = true;

                    return new Depot.DepotCraneTransportJob(crane, item, tile, startbias: startbias, endbias: endbias);
                }

                // Items with a valid logistics job never fall through to the type-filter hoppers
                // below.
                continue;
            }

            // Without a logistics job, the first hopper whose type filter accepts the item is
            // used.
            ExitHopperCC firstOrDefault2 = hoppers.ExitHoppers.Where(h => h != null && h.enabled).OrderBy(h => h.priority).Where(h => !h.gameObject.GetTileNotNull().itemsOnTile.Any() && h.typeFilter.AcceptsItem(item)).FirstOrDefault();
            if (firstOrDefault2 != null)
            {
                Tile tile = firstOrDefault2.GetTileNotNull();
                if (tile.Available()) return new Depot.DepotCraneTransportJob(crane, item, tile, startbias: startbias, endbias: endbias);
            }
        }

        return null;
    }

    /// <summary>
    /// Takes items from entry hoppers, highest y position first. The target is the logistics
    /// segment's target tile, with that segment finalized, or otherwise the first storage tile
    /// available for the item's object type.
    /// </summary>
    [CanBeNull]
    protected virtual Depot.DepotCraneTransportJob GenerateEntryJob()
    {
        if (crane == null) return null;
        foreach (GameObject item in ItemsWaitingForEntry().Where(i => i != null && i.transform != null).OrderByDescending(i => i.transform.position.y))
        {
            LogisticsJob job = logisticsJobManager.GetJobForItem(item);
            Tile tile = null;
            if (job != null)
            {
                LogisticsJobSegment segment = job.FirstSegment;
                if (segment != null)
                {
                    tile = segment.targettile;
                    logisticsJobManager.FinalizeSegment(item);
                }
                else
                {
                    Debug.LogException(new NullReferenceException("segment"));
                    tile = storage.AvailableTiles(item.GetObjectType()).FirstOrDefault();
                }
            }
            else
            {
                tile = storage.AvailableTiles(item.GetObjectType()).FirstOrDefault();
            }

            // Any reservation is freed before the target is checked, even if no tile is found and
            // the loop moves on.
            if (!item.Available()) ReservedResources._Free(item);
            if (crane == null) return null;

            if (tile != null)
            {
                float rot = tile.GetRotationForNextItem(item);

                return new Depot.DepotCraneTransportJob(crane, item, tile, targetRotation: rot);
            }
        }

        return null;
    }

    /// <summary>
    /// Moves an entry-hopper item straight to an accepting exit hopper, bypassing storage. It
    /// returns the first match.
    /// </summary>
    [CanBeNull]
    protected virtual Depot.DepotCraneTransportJob GenerateRelayJob(float startbias = 0, float endbias = 0)
    {
        if (crane == null) return null;

        foreach (GameObject item in ItemsWaitingForEntry().Where(i => i != null && i.transform != null))
        {
            ExitHopperCC firstOrDefault = hoppers.ExitHoppers.Where(h => h != null && h.enabled).OrderBy(h => h.priority).Where(h => !h.gameObject.GetTileNotNull().itemsOnTile.Any() && h.typeFilter.AcceptsItem(item)).FirstOrDefault();

            if (firstOrDefault != null)
            {
                Tile target = firstOrDefault.GetTileNotNull();
                if (target.Available() && crane != null) return new Depot.DepotCraneTransportJob(crane, item, target, startbias: startbias, endbias: endbias);
            }
        }

        return null;
    }


    /// <summary>
    /// Enabled entry hoppers are taken by ascending priority and flattened into the items on their
    /// tiles, keeping only available ones. It throws instead of returning an empty sequence when
    /// hoppers are missing.
    /// </summary>
    [NotNull]
    public virtual IEnumerable<GameObject> ItemsWaitingForEntry()
    {
        if (hoppers == null) throw new NullReferenceException("hoppers");
        if (hoppers.EntryHoppers == null) throw new NullReferenceException("hoppers.EntryHoppers");
        return hoppers.EntryHoppers.Where(e => e != null && e.enabled).OrderBy(h => h.priority).SelectMany(h => h.gameObject.GetTileNotNull().itemsOnTile).AvailableElements();
    }


    /// <summary>
    /// The job is stored as JSON plus its short type name, which is needed to pick the concrete
    /// type when loading.
    /// </summary>
    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        _hoppers = JsonUtility.ToJson(hoppers);
        if (currentJob != null)
        {
            _currentJob = JsonUtility.ToJson(currentJob);
            _currentJobType = currentJob.GetType().Name;
        }
        else
        {
            _currentJob = null;
            _currentJobType = null;
        }

        _currentgood = crane?.goodBeingTransported != null ? crane.goodBeingTransported.Serialize() : null;
    }

    /// <summary>
    /// Inject runs first so the hoppers object exists before JSON overwrites it.
    /// </summary>
    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        this.Inject();
        JsonUtility.FromJsonOverwrite(_hoppers, hoppers);

        if (!string.IsNullOrEmpty(_currentJob))
        {
            // The type is found by simple name in this class's assembly. SingleOrDefault throws if
            // two types share that name, and an unknown name only logs, leaving currentJob
            // unchanged.
            Type target = GetType().Assembly.GetTypes().SingleOrDefault(t => t.Name == _currentJobType);
            if (target != null)currentJob = JsonUtility.FromJson(_currentJob, target) as Depot.AbstractCraneJob; else Debug.LogException(new Exception("Job type " + _currentJobType + " not found."));
            if (currentJob != null)
            {
                if (crane != null) currentJob.crane = crane;
                // A cancelled job is dropped so GenerateNewJob can create a fresh one.
                if (currentJob.craneState == Depot.AbstractCraneJob.CraneState.CANCELLED)
                {
                    currentJob = null;
                }
            }
        }
    }

    /// <summary>
    /// Restoring the carried good waits for this later pass. The good's tile is then passed to
    /// ProcessPickup.
    /// </summary>
    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        if (!string.IsNullOrEmpty(_currentgood) && crane != null)
        {
            crane.goodBeingTransported = SerializationExt.Deserialize(_currentgood);
            if (crane.goodBeingTransported != null) crane.goodBeingTransported.GetTile()?.ProcessPickup(crane.goodBeingTransported, null, true);
        }
    }


    /// <summary>
    /// The arguments must match the registration in Init2.
    /// </summary>
    public void Dispose()
    {
        everySecondManager.Unregister(GenerateNewJob, gameObject, "Generate picker job");
    }
}
