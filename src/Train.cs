/*
 * Represents a train: a locomotive, its wagons, a station schedule and the current path, plus a
 * TrackCurveManager that gets a back-reference on injection. Station progress uses two indices;
 * GotoNextStation copies the target index into the current one and advances the target, wrapping
 * to zero. Component references are stored as strings before serialization. After deserialization
 * the object is injected, the curve manager is restored from JSON, and the references are resolved
 * in a scheduled callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class Train : ISerializationCallbackReceiver, IScheduleOwner<TrainStationCC>
{
    public float lastWarning = -100;
    [NonSerialized] [Inject] [NotNull] public TrackCurveManager curveManager;
    [Inject] [NotNull] private ObjectDestroyer objectDestroyer;
    [Inject] [NotNull] private GlobalInfo globalInfo;
    [NotNull] public readonly List<TrainWagonCC> wagons = new List<TrainWagonCC>();
    [NonSerialized] [NotNull] private List<TrainStationCC> schedule = new List<TrainStationCC>();
    [NotNull] public LocomotiveCC locomotive;
    [SerializeField] public int currentStationIndex = -1;
    public bool cargoLocked;

    [NonSerialized] [CanBeNull] public List<TrackCC> path;
    [NonSerialized] [CanBeNull] public TrackCC currentStartTrackStart;
    [NonSerialized] [CanBeNull] public TrackCC currentStartTrackEnd;

    [SerializeField] public int targetStationIndex;

    [SerializeField] List<string> _wagonrep;
    [SerializeField] string _locomotiverep;
    [SerializeField] string _currentStartTrackStart;
    [SerializeField] string _currentStartTrackEnd;
    [SerializeField] List<string> _schedule;
    [SerializeField] string _curveManager;
    [SerializeField] [CanBeNull] List<string> _path;

    public List<TrainStationCC> GetSchedule() => schedule;

    public TrainStationCC GetCurrentTarget()
    {
        // The modulo keeps the index inside the schedule even when it exceeds Count; an empty
        // schedule gives null.
        return schedule.Any() ? schedule[targetStationIndex % schedule.Count] : null;
    }

    [Inject]
    void Init()
    {
        curveManager.train = this;
    }
    
    public void Register([NotNull] TrainWagonCC trainWagonController)
    {
        if (trainWagonController == null)
            throw new ArgumentNullException(nameof(trainWagonController));
        
        trainWagonController.InitTrain(this);
        wagons.Add(trainWagonController);
    }

    public float Weight()
    {
        // A base of 1, plus 1 per loaded wagon and 0.5 per empty or null entry. Three wagons with
        // one loaded weigh 1 + 1 + 0.5 + 0.5 = 3.
        return 1 + wagons.Sum(w => w != null && w.cargo != null ? 1f : 0.5f);
    }

    public void Destroy()
    {
        if (globalInfo != null && locomotive != null)
        {
            // Destroying the train refunds the price of the locomotive's type.
            globalInfo.Money += locomotive.type.Price;
        }

        // Iterates over a copy of the non-null wagons, so the wagons list itself is not enumerated
        // while objects are destroyed.
        foreach (TrainWagonCC w in wagons.Where(w => w != null).ToList())
        {
            objectDestroyer.Destroy(w.gameObject, true);
        }

        curveManager.UnreserveSegments();
    }

    [NotNull] public IEnumerable<GameObject> Cargo => wagons.Where(e => e != null).Select(w => w.cargo).NotNull();

    public override string ToString()
    {
        return locomotive != null ? locomotive.name : base.ToString();
    }

    [Pure]
    [CanBeNull]
    public TrainWagonCC AvailableWagon([NotNull] TrainStationCC station)
    {
        if (station == null)
            throw new ArgumentNullException(nameof(station));
        // Only the first Size wagons, as set by the station's object type, are eligible here.
        return wagons.Take(station.objectType.baseInfo.Size)
            .FirstOrDefault(w => w != null && w.type.Cargo && w.cargo == null);
    }
    
    [Pure]
    [CanBeNull]
    public TrainWagonCC AvailableWagon()
    {
        return wagons.FirstOrDefault(w => w != null && w.type.Cargo && w.cargo == null);
    }

    [Pure]
    public bool FullyLoaded([NotNull] TrainStationCC station) => AvailableWagon(station) == null;

    public void UnlockCargo()
    {
        // Each wagon goes through Free and is re-registered with its current tile; LockCargo only
        // unregisters them.
        foreach (TrainWagonCC wagon in wagons)
        {
            this.Free(wagon);
            wagon.RegisterToCurrentTile();
        }

        cargoLocked = false;
    }

    public void LockCargo()
    {
        foreach (TrainWagonCC wagon in wagons)
        {
            wagon.UnregisterFromCurrentTile();
        }

        cargoLocked = true;
    }

    public void GotoNextStation()
    {
        if (path != null)
        {
            this.currentStartTrackEnd = path.Last();
            // Remembers the last track and the one up to four places before it as the start span.
            // For example, 12 tracks give index 7 and 3 tracks give index 0.
            this.currentStartTrackStart = path.ElementAt(Mathf.Max(0, path.Count - 5));
        }

        this.path = null;
        this.currentStationIndex = this.targetStationIndex;
        this.targetStationIndex++;
        if (this.targetStationIndex >= schedule.Count)
        {
            this.targetStationIndex = 0;
        }
    }

    public void OnBeforeSerialize()
    {
        // Cleared first, so a null path saves as null and OnDelayedDeserialize leaves path null.
        _path = null;
        if (path != null)
        {
            SerializationUtil.ComponentListToString(path, ref _path);
        }

        _curveManager = JsonUtility.ToJson(curveManager);

        SerializationUtil.ComponentListToString(schedule, ref _schedule);
        SerializationUtil.MonoBehaviourListToString(wagons, ref _wagonrep);
        SerializationUtil.MonoBehaviourToString(locomotive, ref _locomotiverep);
        SerializationUtil.MonoBehaviourToString(currentStartTrackStart, ref _currentStartTrackStart);
        SerializationUtil.MonoBehaviourToString(currentStartTrackEnd, ref _currentStartTrackEnd);
    }

    public void OnAfterDeserialize()
    {
        // Injection must come first so that curveManager exists before the JSON overwrites its
        // fields.
        this.Inject();


        JsonUtility.FromJsonOverwrite(_curveManager, curveManager);

        // References are resolved later by the scheduled callback, not during this deserialization
        // callback.
        DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);
    }

    void OnDelayedDeserialize()
    {
        SerializationUtil.StringToMonoBehaviourList(_wagonrep, wagons);
        SerializationUtil.StringToMonoBehaviour(_locomotiverep, ref locomotive);

        SerializationUtil.StringToMonoBehaviour(_currentStartTrackStart, ref currentStartTrackStart);
        SerializationUtil.StringToMonoBehaviour(_currentStartTrackEnd, ref currentStartTrackEnd);

        // A missing list leaves schedule or path at its current value.
        if (_schedule != null)
        {
            SerializationUtil.StringToComponentList(_schedule, ref schedule, false);
        }

        if (_path != null)
        {
            SerializationUtil.StringToComponentList(_path, ref path, true);
        }
    }

    public void DrawGizmo()
    {
        // ReSharper disable once UseNullPropagation
        if (path != null)
        {
            // Draws the path as green spheres; without a path it marks the locomotive position in
            // red.
            foreach (TrackCC track in this.path)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(track.SafePosition(), .3f);
            }
        }
        else if (locomotive != null && locomotive.transform != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(locomotive.transform.position, .3f);
        }
    }
}
