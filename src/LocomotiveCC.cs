/*
 * Drives one locomotive every physics step: it asks the move checker whether to drive or stop,
 * changes speed, moves a position along the train's current curve, places each wagon behind the
 * one before, and halts at the next station on arrival. InjectFrom wires the services, subscribes
 * to schedule changes and defers LateInit to the next frame. LateInit takes the Train from the
 * wagon component if none is set, and registers path generation and blocked-path rerouting with
 * the two timer managers. The Train is kept as JSON in _train across serialization and rebuilt
 * afterwards. Warning gives the status key for the flag shown above it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class LocomotiveCC : WorldObjectController<LocomotiveInfo>, IWarningFlagTarget, IArrowListOwner, IScheduleOwner<TrainStationCC>, INameOwner {
    public enum TrainState {
        Stopped,
        Accelerating,
        Running,
        Decelerating
    }

    /// <summary>
    /// When neither driving nor stopping is requested, FixedUpdate only decelerates while speed is
    /// above this, so the train can keep rolling at 0.4 or less instead of halting.
    /// </summary>
    private const float slowSpeed = 0.4f;

    public bool              active;
    public bool              waitAtStation;
    public float             speed;
    /// <summary>
    /// Distance along the train's current curve; wagon i is placed at this value minus i.
    /// </summary>
    public float             relativePosition;
    public TrainState        state;
    private ParticleSystem   particles;
    private TrainWagonCC     tw;
    [NonSerialized] public Train train;

    [Inject]
    [NotNull]
    private TrackSegmentManager segmentManager;

    [Inject]
    [NotNull]
    private EverySecondManager everySecond;

    [Inject]
    [NotNull]
    private EveryFifthSecondManager everyFifthSecondManager;

    [Inject]
    [NotNull]
    private WarningFlagSpawnerCC warningFlagSpawner;

    [Inject]
    [NotNull]
    private TrainPathFinder pathFinder;

    [Inject]
    [NotNull]
    private SignalBus signalBus;

    [Inject]
    [NotNull]
    public TrainMoveChecker moveChecker;

    [NonSerialized]
    [NotNull]
    public List<ArrowRenderer> arrows = new List<ArrowRenderer>();

    /// <summary>
    /// Holds the JSON form of train, written in OnBeforeSerialize and read back in
    /// OnDelayedDeserialize.
    /// </summary>
    [SerializeField]
    private string _train;

    /// <summary>
    /// Unity's overloaded equality makes this == null true for a destroyed component, so a
    /// destroyed locomotive, or one without metadata, reports "?".
    /// </summary>
    public string GetName() {
        if (this == null) return "?";
        if (gameObject == null) return "?";
        if (!gameObject.HasMeta()) return "?";
        return gameObject.Meta().givenname;
    }

    public void UpdateName(string newName) {
        if (this != null && gameObject != null) gameObject.Meta().givenname = newName;
    }

    /// <summary>
    /// Only the track segment manager, path finder and move checker are checked for null here. The
    /// warning flag spawner is added as a new component on this object rather than taken from the
    /// fast path.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        segmentManager = injectionFastPath.trackSegmentManager
                      ?? throw new ArgumentNullException("injectionFastPath.trackSegmentManager");

        everySecond = injectionFastPath.everySecondManager;

        everyFifthSecondManager = injectionFastPath.everyFifthSecondManager;

        warningFlagSpawner = gameObject.AddComponentNotNull<WarningFlagSpawnerCC>();
        warningFlagSpawner.Init(injectionFastPath, this);

        pathFinder = injectionFastPath.pathFinder
                  ?? throw new ArgumentNullException("injectionFastPath.pathFinder");

        moveChecker = injectionFastPath.moveChecker
                   ?? throw new ArgumentNullException("injectionFastPath.moveChecker");

        signalBus = injectionFastPath.signalBus;
        signalBus.Subscribe<Signal.TrainScheduleChanged>(ReactToScheduleChange);

        injectionFastPath.nextFrameManager.Register(LateInit);
    }

    /// <summary>
    /// Reacts only to signals about this train, and only when the new schedule has stations. The
    /// train then restarts from before the first stop, with index -1 and target 0, and its old path
    /// is dropped.
    /// </summary>
    private void ReactToScheduleChange([CanBeNull] Signal.TrainScheduleChanged tsc) {
        if (tsc != null && tsc.train == train) {
            if (train != null
                && train.GetSchedule()
                        .Any()) {
                Debug.Log($"1112 = {1112}");
                train.currentStationIndex = -1;
                train.targetStationIndex  = 0;
                train.path                = null;
            }
        }
    }

    /// <summary>
    /// Logs an exception and returns an empty list when there is no train, so callers can still
    /// iterate the result.
    /// </summary>
    public List<TrainStationCC> GetSchedule() {
        if (train == null) {
            Debug.LogException(new Exception("No train"));
            return new List<TrainStationCC>();
        }

        return train.GetSchedule();
    }

    public TrainStationCC GetCurrentTarget() {
        return train?.GetCurrentTarget();
    }

    public List<ArrowRenderer> GetArrowList() => arrows;

    private bool inited;

    /// <summary>
    /// The inited flag makes this run at most once, and it does nothing if the object was destroyed
    /// before the deferred call.
    /// </summary>
    private void LateInit() {
        if (this == null || gameObject == null || inited) return;
        inited = true;

        tw = GetComponent<TrainWagonCC>();

        // A train may already exist from deserialization; otherwise the one held by the wagon
        // component on this object is used.
        if (train == null) {
            train = tw.train;
        }

        everySecond.Register(
            () => pathFinder.GenerateNewPath(in train),
            gameObject,
            "Train.GenerateNewPath");

        everyFifthSecondManager.Register(
            () => pathFinder.RepathIfBlocked(in train),
            gameObject,
            "Train.RepathIfBlocked");

        // This may be null if no child has a particle system; UpdateSmokeIntensity then returns
        // early.
        particles = transform.NN("?")
                             .GetComponentInChildren<ParticleSystem>();
    }

    private void FixedUpdate() {
        UpdateArrows();

        if (train == null) return;
        // Wraps the station index to 0 when it runs past the end of the schedule. For example,
        // index 3 on a schedule of 3 stations becomes 0.
        if (train.currentStationIndex >= train.GetSchedule().Count) train.currentStationIndex = 0;

        {
            UpdateSmokeIntensity();
        }

        if (train == null) throw new NullReferenceException(nameof(train));

        if (train.curveManager.CurrentTrack() == null) {
            train.curveManager.TryReinitTrack();
        }

        // Driving takes precedence over stopping. With neither requested, speed only falls while
        // above slowSpeed.
        if (moveChecker.ShouldDrive(in train)) {
            Accelerate();
        }
        else if (moveChecker.ShouldStop(in train)) {
            Stop();
        }
        else if (speed > slowSpeed) {
            Decelerate();
        }

        if (speed > 0) {
            Drive();
        }

        // Cargo is locked while the train moves and unlocked once speed is within 0.01 of zero.
        if (speed > 0f && train != null && !train.cargoLocked) {
            train.LockCargo();
        }
        else if (Math.Abs(speed) < 0.01f && train != null && train.cargoLocked) {
            train.UnlockCargo();
        }
    }

    /// <summary>
    /// Accelerating gives 100 particles per second at start speed 4.8, Running gives 60 at 3.2, and
    /// Stopped or Decelerating gives 20 at 3. Unity's module structs write straight through to the
    /// particle system.
    /// </summary>
    private void UpdateSmokeIntensity() {
        if (particles == null) return;
        ParticleSystem.EmissionModule em = particles.emission;

        switch (state) {
            case TrainState.Accelerating:
                em.rateOverTime                    = 100f;
                ParticleSystem.MainModule accMain  = particles.main;
                accMain.startSpeed                 = 4.8f;
                break;
            case TrainState.Running:
                em.rateOverTime           = 60f;
                ParticleSystem.MainModule runMain = particles.main;
                runMain.startSpeed        = 3.2f;
                break;
            default:
                em.rateOverTime           = 20f;
                ParticleSystem.MainModule idleMain = particles.main;
                idleMain.startSpeed       = 3f;
                break;
        }
    }

    /// <summary>
    /// Each arrow starts one unit above the locomotive. It is hidden when shorter than 3 units,
    /// which is tested as a squared length against 9 to avoid a square root.
    /// </summary>
    private void UpdateArrows() {
        foreach (ArrowRenderer arr in arrows) {
            if (arr == null) continue;

            if (this == null || transform == null)
                throw new NullReferenceException(nameof(transform));

            var position = transform.position;
            var up       = Vector3.up;

            arr.start = position + up;
            arr.gameObject.SetActive((arr.start - arr.end).sqrMagnitude > 3f * 3f);
        }
    }

    /// <summary>
    /// Uses an arrival tolerance of 1, where Drive uses 0, so a train left within one unit of its
    /// stop is treated as arrived.
    /// </summary>
    public void CheckAfterReset() {
        if (train == null) return;
        var curveManager = train.curveManager;
        if (curveManager.Arrived(relativePosition, epsilon: 1f)) {
            StopAtStation(curveManager);
        }
    }

    private void Drive() {
        if (train == null) return;
        var curveManager = train.curveManager;

        curveManager.Advance(ref relativePosition, speed * Time.deltaTime);

        if (curveManager.Arrived(relativePosition, epsilon: 0f)) {
            StopAtStation(curveManager);
        }
        else if (curveManager.curvePoints.points.Count > 0) {
            MoveTrain(curveManager);
        }
    }

    /// <summary>
    /// Zeroes speed, clears the curve and moves to the next station index, then registers the train
    /// at the station now at currentStationIndex. If that index is out of range, it logs an
    /// exception instead.
    /// </summary>
    private void StopAtStation([NotNull] TrackCurveManager curveManager) {
        if (train == null) return;
        speed = 0.0f;
        curveManager.Clear();
        train.GotoNextStation();

        if (train.GetSchedule().Count > train.currentStationIndex) {
            TrainStationCC nextStation = train.GetSchedule()[train.currentStationIndex];
            if (nextStation != null) {
                nextStation.RegisterTrain(train);
            }
        }
        else {
            Debug.LogException(
                   new Exception(
                       $"StopAtStation {train.GetSchedule().Count} <= {train.currentStationIndex}"),
                   gameObject);
        }
    }

    /// <summary>
    /// Wagons skipped as null do not take a slot in the offset. All wagons share one animation
    /// frame: floor(relativePosition * 8 % 4). For example, 1.3 gives 10.4 % 4 = 2.4, so frame 2,
    /// and the four frames cycle every half unit of travel.
    /// </summary>
    private void MoveTrain([NotNull] TrackCurveManager curveManager) {
        if (train == null) return;

        var offset = 0;
        foreach (var wagon in train.wagons) {
            if (wagon == null || wagon.transform == null) continue;

            Transform          wg          = wagon.transform;
            var                frameOffset = Mathf.FloorToInt(relativePosition * 8f % 4f);
            AnimationCC      ta            = wagon.animationcc;
            if (ta != null) {
                ta.SetFrameManual(frameOffset);
            }

            wg.position = curveManager.curvePoints.GetPosition(relativePosition - offset);
            wg.rotation = curveManager.curvePoints.GetRotation(relativePosition - offset);
            offset      += 1;
        }
    }

    private void Decelerate() {
        // If speed drops below zero, the train stops fully rather than reversing.
        speed -= type.Deacceleration * Time.fixedDeltaTime;
        if (speed < 0) {
            Stop();
        }
        else {
            state = TrainState.Decelerating;
        }
    }

    private void Stop() {
        speed = 0.0f;
        state = TrainState.Stopped;
    }

    /// <summary>
    /// Acceleration is divided by train weight, so heavier trains gain speed more slowly. For
    /// example, Acceleration 2 and weight 4 add 0.5 per second. State becomes Running only once
    /// speed is capped at MaxSpeed.
    /// </summary>
    private void Accelerate() {
        if (train == null) return;
        float acc = type.Acceleration / train.Weight();
        speed += acc * Time.deltaTime;
        if (speed > type.MaxSpeed) {
            state = TrainState.Running;
            speed = type.MaxSpeed;
        }
        else {
            state = TrainState.Accelerating;
        }
    }

    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        _train = JsonUtility.ToJson(train);
    }

    /// <summary>
    /// After the train is rebuilt, each wagon is bound to the new instance and track reservations
    /// are forced to be redone.
    /// </summary>
    public override void OnDelayedDeserialize() {
        train = JsonUtility.FromJson<Train>(_train);

        foreach (TrainWagonCC carriage in train.wagons) {
            if (carriage != null) carriage.InitTrain(train);
        }

        segmentManager.ForceRereservation();
    }

    public override Vector3 WarningFlagPosition() {
        if (this == null || gameObject == null) return Vector3.zero;

        // Places the flag 0.75 units to the locomotive's right.
        Vector3 off = this.SafePosition() + this.SafeRotation() * Vector3.right * 0.75f;
        return off;
    }

    /// <summary>
    /// Checks run in this order: deactivated, no train, empty schedule, then no path. The path
    /// check is skipped while waitAtStation is set, and a path shorter than 1 counts as none.
    /// </summary>
    public (bool, string) Warning() {
        if (!active) {
            return (true, "Train.Status.Deactivated");
        }

        if (train == null) return (true, "?");

        if (!train.GetSchedule().Any()) {
            return (true, "Train.Status.NoSchedule");
        }

        if (!waitAtStation && train.curveManager.curvePoints.length < 1) {
            return (true, "Train.Status.NoPath");
        }

        return (false, "Train.Status.Okay");
    }
}
