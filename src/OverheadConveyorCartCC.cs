/*
 * Drives one overhead conveyor cart. Each Update runs the current job, which sets horizontal and
 * vertical velocities; the cart turns these into its position and its hook's height. SetJob
 * reserves an item and builds a job for it, and the job calls Load to hang the item on the hook
 * and DropOff to release it on a tile. When a job with a target is saved, the carried item and the
 * source conveyor's position are stored. On delayed load the item is reattached and dropped
 * straight back at that source instead of resuming the job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class OverheadConveyorCartCC : WorldObjectController<OverheadConveyorCartInfo>
{
    public GameObject hook;

    [NonSerialized] public OverheadConveyorCartJob job;

    public Vector3 velocity = Vector3.zero;

    /// <summary>
    /// Start replaces this with a random value only while it is near zero, so a loaded cart keeps
    /// its stored id.
    /// </summary>
    public float id;

    /// <summary>
    /// Hook height relative to the cart; Update moves it by verticalVelocity and never lets it
    /// exceed 1.125.
    /// </summary>
    public float height;

    public float verticalVelocity;

    [NonSerialized] public GameObject goodBeingTransported;

    [Inject] [NotNull] private ObjectFactory objectFactory;

    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    [Inject] [NotNull] private OverheadConveyorNetworkManager networkManager;

    [Inject] [NotNull] [ItemNotNull] private List<OverheadConveyorCC> overheadConveyors;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        objectFactory = injectionFastPath.objectFactory;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        if (injectionFastPath.overheadConveyorNetworkManager == null)
            throw new NullReferenceException("injectionFastPath.overheadConveyorNetworkManager");
        networkManager = injectionFastPath.overheadConveyorNetworkManager;
        overheadConveyors = injectionFastPath.overheadConveyorNodes;
    }

    [CanBeNull]
    public OverheadConveyorCC Conveyor => overheadConveyors.FirstOrDefault(cc =>
        TileManager.GetNotNull(cc) == TileManager.Get(this));

    private void Start()
    {
        // The hook is created and parented under the cart, and its height starts at
        // HeightElevated.
        hook = objectFactory.Create(objectTypeRepo.Get(type.HookPrefab), gameObject);
        hook.SetParent(gameObject, true);
        height = type.HeightElevated;
        verticalVelocity = 0;
        if (Math.Abs(id) < 0.01f) id = UnityEngine.Random.value;
    }

    private void Update()
    {
        if (this == null) return;
        // A job whose item no longer exists is dropped before it can run.
        if (job != null && job.item == null) job = null;

        if (job != null)
        {
            job.Process(ref velocity, ref verticalVelocity);
            // This frame's velocities are still applied even when the job has just finished.
            if (job.state == OverheadConveyorCartJob.State.FINISHED) job = null;

            height += verticalVelocity * Time.deltaTime;
            height = Mathf.Min(1.125f, height);

            if (transform == null) throw new NullReferenceException("transform");
            transform.position += velocity * Time.deltaTime;
        }
        else
        {
            // Without a job the cart stands still, and the hook stays at its last height.
            velocity = Vector3.zero;
            verticalVelocity = 0;
        }

        // The hook's local position is refreshed every frame, also while the cart is idle.
        hook.NN("hook").transform.NN("hooktransform").localPosition = Vector3.up * height;
    }

    public void Load(GameObject item)
    {
        goodBeingTransported = item;
        TileManager.GetNotNull(goodBeingTransported).ProcessPickup(goodBeingTransported, hook, true);
        Debug.Log($"load goodBeingTransported = {goodBeingTransported}");
    }

    public void DropOff(Tile tileToDropOn)
    {
        if (goodBeingTransported == null) throw new NullReferenceException("goodBeingTransported");
        // The reservation that SetJob took is released before the item is put on the tile.
        this.Free(goodBeingTransported);
        tileToDropOn.ProcessDrop(goodBeingTransported, null, true, true);
        goodBeingTransported = null;
    }

    public void SetJob(GameObject item, OverheadConveyorCC source, OverheadConveyorCC target)
    {
        job = new OverheadConveyorCartJob(networkManager);

        // An item held only for conveyors and inserters is freed first, so the cart can reserve
        // it.
        if (item.ReservedBy() == ReservedResources.OnlyForConveyorsAndInserters)
            ReservedResources.OnlyForConveyorsAndInserters.Free(item);

        this.Reserve(item);
        job.Init(item, source, target, this);
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        _goodBeingTransported = null;
        _source = Vector3.zero;
        // Without a job target, both saved fields keep their cleared values, so nothing is
        // restored on load.
        if (job?.target != null)
        {
            if (job.source == null) throw new NullReferenceException("job.source");
            _source = (Vector3) TileManager.GetNotNull(job.source);
            SerializationUtil.GameObjectToString(goodBeingTransported, ref _goodBeingTransported);
        }
    }

    [UnityEngine.SerializeField] string _goodBeingTransported;

    [UnityEngine.SerializeField] Vector3 _source;

    public override void OnDelayedDeserialize()
    {
        // After this the item lies on the source tile and the cart has no job.
        if (!string.IsNullOrEmpty(_goodBeingTransported))
        {
            SerializationUtil.StringToGameObject(_goodBeingTransported, ref goodBeingTransported);
            Load(goodBeingTransported);
            var source = TileManager.GetNotNull(_source);
            Debug.Log($"source = {source}");
            DropOff(source);
        }
    }
}
