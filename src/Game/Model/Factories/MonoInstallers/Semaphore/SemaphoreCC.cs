/*
 * Drives a track signal. Each frame it reads which trains reserve the segment in front of it, and
 * optionally segments further ahead of an approaching train. It then picks red, yellow or green
 * and swings a gate pivot toward a matching angle. Trains call Green(train) to learn whether they
 * may pass, and the blocking list built in Update is the shared state behind that answer. Start
 * relies on the factory and managers set in InjectFrom, and it registers the semaphore on its
 * tile, which OnFinalize undoes; Start and OnDisable also trigger a network re-check and segment
 * invalidation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Model.Factories.MonoInstallers.Track;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Game.Model.Factories.MonoInstallers.Semaphore
{
  public class SemaphoreCC : BuildingCC<SemaphoreInfo>, IFinalizationCallbackReceiver, IDeconstructable
  {
    [NotNull]
    private SemaphorePlacementEvaluator semaphorePlacementEvaluator;

    [NotNull]
    private VoxelModel voxelModel;

    [NotNull]
    private TrackSegmentManager segmentManager;

    [NotNull]
    private TrackNetworkManager trackNetworkManager;

    [NotNull]
    private ObjectFactory objectFactory;

    [NotNull]
    private NextFrameManager nextFrameManager;

    [CanBeNull]
    private Transform gateTransform;
        
    /// <summary>
    /// Trains that currently hold the way ahead. The list is rebuilt from scratch every Update and
    /// read by Green(train).
    /// </summary>
    [NotNull]
    private List<Train> blockingTrains = new List<Train>();

    /// <summary>
    /// Gate turn rate in degrees per second, so a full red-to-green swing of 90 degrees takes half
    /// a second.
    /// </summary>
    private const float ClosingOpeningSpeed = 180f;

    private StationState state = StationState.GREEN;
    
    /// <summary>
    /// Forces the first SetState call to apply even though state already starts as GREEN, so the
    /// animation frame and target angle get set once.
    /// </summary>
    private bool inited;

    /// <summary>
    /// Segment in front, kept across frames and looked up again only when missing or marked
    /// invalid.
    /// </summary>
    private TrackSegment cachedFrontSegment;

    private float targetRotation;

    private float currentRotation;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
      base.InjectFrom(injectionFastPath);
      
      semaphorePlacementEvaluator =
        injectionFastPath.semaphorePlacementEvaluator ?? throw new NullReferenceException("semaphorePlacementEvaluator");
      voxelModel = injectionFastPath.VoxelModel(this);
      segmentManager = injectionFastPath.trackSegmentManager ?? throw new NullReferenceException("segmentManager");
      trackNetworkManager =
        injectionFastPath.trackNetworkManager ?? throw new NullReferenceException("trackNetworkManager");
      objectFactory = injectionFastPath.objectFactory;
      nextFrameManager = injectionFastPath.nextFrameManager;
      
      // Raises the semaphore by a height the evaluator derives from the tile and the yaw angle.
      var height = semaphorePlacementEvaluator.GetHeight(this.GetTileNotNull(), this.SafeRotation().eulerAngles.y);
      if (this != null && transform != null)
        transform.position += height * Vector3.up;
    }

    private void OnDisable()
    {
      // Lets the network re-evaluate this semaphore now and defers segment invalidation to the
      // next frame.
      if (trackNetworkManager != null)
        trackNetworkManager.CheckSemaphore(this);
      
      if (segmentManager != null)
        nextFrameManager.Register(segmentManager.Invalidate);
    }

    public bool Green() => state == StationState.GREEN;

    public bool Red() => state == StationState.RED;

    public bool Yellow() => state == StationState.YELLOW;

    [CanBeNull]
    public SubTile frontTile
    {
      get
      {
        // Points one unit ahead along the semaphore's facing, while backTile uses one unit behind;
        // the tile found there is narrowed with GetSubTileForHeight.
        var pos = this.SafePosition() + this.SafeRotation() * Vector3.forward;
        return GetSubTileForHeight(TileManager.Get(in pos));
      }
    }

    [CanBeNull]
    public SubTile backTile
    {
      get
      {
        var pos = this.SafePosition() + this.SafeRotation() * Vector3.back;
        return GetSubTileForHeight(TileManager.Get(in pos));
      }
    }

    [NotNull]
    public SubTile SubTile => GetSubTileForHeight(this.GetTileNotNull());

    /// <summary>
    /// Trains reserving the segment behind the semaphore. Returns an empty list when there is no
    /// back tile or no segment there.
    /// </summary>
    [NotNull]
    private List<Train> ApproachingTrains()
    {
      if (backTile == null)
        return new List<Train>();

      return segmentManager.GetSegment(backTile)?.GetReservingTrains() ?? new List<Train>();
    }

    private void Start()
    {
      this.GetTile()
        .NN("Tile")
        .semaphores.Add(this);

      // An empty pivot object at GatePosition carries the gate. The mast sits at -GatePosition
      // inside it, so it appears unmoved while rotating around that point.
      var temp = new GameObject();
      temp.SetParent(gameObject, true);
      
      var tempTransform = temp.transform;
      if (tempTransform == null)
        throw new NullReferenceException("temp");
      gateTransform = tempTransform;
      gateTransform.localPosition = type.GatePosition;

      var mast = objectFactory.Create(type.GateType.NN("?"));
      mast.SetParent(temp, false);
      var meshRenderer = mast.GetComponent<MeshRenderer>();
      if (meshRenderer == null)
        throw new NullReferenceException("meshRenderer");
      meshRenderer.enabled = true;
      var gTransform = mast.transform;
      if (gTransform == null)
        throw new ArgumentNullException(nameof(gTransform));
      gTransform.localPosition = -type.GatePosition;
      
      // Starts red, and the first Update recomputes the real state.
      SetState(StationState.RED);
      
      trackNetworkManager.CheckSemaphore(this);
      segmentManager.Invalidate();
    }

    private void SetState(StationState s)
    {
      if (state != s || !inited)
      {
        state = s;
        inited = true;

        voxelModel.SetAnimationFrame((int) s, objectType.modelInfo);

        // Red maps to 0 degrees, yellow to 45 and green to 90, and Update turns the gate toward
        // this angle.
        targetRotation = s == StationState.RED ? 0 : s == StationState.YELLOW ? 45 : 90;
      }
    }

    private void Update()
    {
      blockingTrains.Clear();
      if (frontTile != null)
      {
        if (cachedFrontSegment == null || cachedFrontSegment.invalid)
          cachedFrontSegment = segmentManager.GetSegment(frontTile);
        if (cachedFrontSegment?.GetReservingTrains() is { } reservingTrain)
          blockingTrains.AddRange(reservingTrain);

        // Green is set first and then overridden in the same frame, so only the final choice of
        // the frame reaches Green(train) and the gate.
        SetState(StationState.GREEN);
        if (blockingTrains.Any())
          SetState(StationState.RED);
        else
        {
          // Look-ahead runs only with a LookAhead of 2 or more. The first approaching train's next
          // LookAhead+1 segments are scanned, and the first one reserved by any other train turns
          // the light yellow and adds those trains as blockers.
          if (type.LookAhead >= 2)
          {
            var appTrain = ApproachingTrains().FirstOrDefault();
            if (appTrain != null)
            {
              var trains = appTrain.curveManager
                .NextSegments(type.LookAhead + 1, 100)
                .Where(s => s != null)
                .Select(s => s.GetReservingTrains())
                .Where(t => t.Any(e => e != appTrain))
                .FirstOrDefault()
                ?.ToList();
              if (trains != null && trains.Any())
              {
                SetState(StationState.YELLOW);
                blockingTrains.AddRange(trains.Except(blockingTrains));
              }
            }
          }
        }
      }

      // Moves currentRotation toward targetRotation by speed times frame time and clamps at the
      // target. For example, 0 to 90 at 60 fps steps 3 degrees per frame and takes 30 frames; the
      // negative Z angle sets the swing direction.
      if (currentRotation < targetRotation)
      {
        currentRotation += ClosingOpeningSpeed * Time.deltaTime;
        if (currentRotation > targetRotation)
          currentRotation = targetRotation;

        if (gateTransform != null)
          gateTransform.localRotation = Quaternion.Euler(0f, 0f, -currentRotation);
      }
      else if (currentRotation > targetRotation)
      {
        currentRotation -= ClosingOpeningSpeed * Time.deltaTime;
        if (currentRotation < targetRotation)
          currentRotation = targetRotation;

        if (gateTransform != null)
          gateTransform.localRotation = Quaternion.Euler(0f, 0f, -currentRotation);
      }
    }

    /// <summary>
    /// A train may pass when nothing blocks, or when it is itself among the blockers, such as the
    /// train that holds the segment ahead.
    /// </summary>
    public bool Green([CanBeNull] Train train)
    {
      return !blockingTrains.Any() || blockingTrains.Contains(train);
    }

    public void OnFinalize()
    {
      this.GetTile()
        .NN("Tile")
        .semaphores.Remove(this);
    }

    /// <summary>
    /// Cast to int, these values are used as the voxel animation frame: GREEN 0, YELLOW 1, RED 2.
    /// </summary>
    private enum StationState
    {
      GREEN,
      YELLOW,
      RED
    }
  }
}
