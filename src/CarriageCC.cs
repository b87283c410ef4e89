/*
 * A carriage shuttles between the stations on its schedule, carrying at most one logistics item
 * per leg. Each Update proceeds only when the carriage is active, its wait time has passed and at
 * least two stations are scheduled. It then picks the next station in round-robin order and asks
 * the navigation helper for an A* path. On arrival it drops any carried item on the segment's
 * target tile, finalizes that segment, and loads a new segment leaving the station just reached.
 * In auto mode the schedule is rebuilt from the parent station's links, and station references
 * round-trip through strings for saving.
 */
using JetBrains.Annotations;
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

[Serializable]
public class CarriageCC : CarryingThingCC<CarriageInfo>, IScheduleOwner<CarriageStationCC>, IArrowListOwner, INameOwner, IFinalizationCallbackReceiver
{
	/// <summary>
	/// Not saved; UpdateArrows re-anchors the start of each arrow to this carriage every frame.
	/// </summary>
	[NonSerialized][NotNull] public List<ArrowRenderer> arrows = new List<ArrowRenderer>(); 
	[NotNull] private List<CarriageStationCC> schedule = new List<CarriageStationCC>();
	public bool active = true;
	public bool autoMode = true;
	/// <summary>
	/// Starts at -1 so the first increment in Update selects schedule index 0.
	/// </summary>
	private int nextStationNum = -1;
	[NotNull, Inject] private TileEnumerator tileEnumerator;
	[NotNull, Inject] private Actions.NavigationUtil navigationUtil;
	[NotNull, Inject] private LogisticsJobManager logisticsJobManager;
	[NotNull, Inject] private List<CarriageStationCC> allStations;
	/// <summary>
	/// The segment whose item is being carried; set in LoadItemFromStation and cleared after the
	/// drop in Update.
	/// </summary>
	private LogisticsJobSegment currentSegment;
	/// <summary>
	/// Update does nothing until Time.time reaches this; it is set two seconds after each arrival.
	/// </summary>
	private float waituntil;
	[CanBeNull] public CarriageStationCC parentStation;
	[CanBeNull] private CarriageStationCC currentTargetStation;
	[NotNull] private Seeker seeker;
	[NotNull] private AIPath lerp;
	/// <summary>
	/// Null means no leg is in progress, which makes Update plan the next one.
	/// </summary>
	[CanBeNull] private Path path;

	// serialization required fields:
	[SerializeField] private string _currentTargetStation;
	[SerializeField] private string _parentStation;
	[SerializeField] private List<string> _schedule;
	// end of serialization required fields

	public List<CarriageStationCC> GetSchedule()
	{
		return schedule;
	}

	public CarriageStationCC GetCurrentTarget()
	{
		return currentTargetStation;
	}

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		tileEnumerator = injectionFastPath.tileEnumerator;
		navigationUtil = injectionFastPath.navigationUtil;
		allStations = injectionFastPath.carriageStations;
		// The job manager is used unconditionally by Update and LoadItemFromStation, so a missing
		// one fails here instead.
		if (injectionFastPath.logisticsJobManager == null)
		{
			throw new NullReferenceException("injectionFastPath.logisticsJobManager");
		}
		logisticsJobManager = injectionFastPath.logisticsJobManager;
	}

	public string GetName()
	{
		// Unity's overloaded equality makes this true for a destroyed component, so "?" is
		// returned instead of touching its GameObject.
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
			return "?";
		}

		return gameObject.Meta().givenname;
	}

	public void UpdateName(string newName)
	{
		if (this == null)
		{
			return;
		}

		if (gameObject == null)
		{
			return;
		}

		if (!gameObject.HasMeta())
		{
			return;
		}

		gameObject.Meta().givenname = newName;
	}

	/// <summary>
	/// Flattens the position to y = 0, sets up navigation, keeps the animation paused until a leg
	/// begins, and builds the auto schedule.
	/// </summary>
	private void Start()
	{
		var pos = this.SafePosition();
		pos = new Vector3(pos.x, 0, pos.z);
		if (this != null)
		{
			if (transform != null)
			{
				transform.position = pos;
			}
		}

		navigationUtil.SetupNavigationAgentStuff(this, true);
		seeker = this.GetComponentNotNull<Seeker>();
		lerp = gameObject.GetComponentNotNull<AIPath>();
		lerp.rotationSpeed = type.RotationSpeed;
		lerp.radius = 2;
		SetPaused(true);
		GenerateAutoScheduleIfRequired();
	}

	private void Update()
	{
		UpdateArrows();
		if (!active)
		{
			return;
		}

		if (Time.time < waituntil)
		{
			return;
		}

		var schedulecount = schedule.NotNull().Count();
		if (schedulecount < 2)
		{
			return;
		}

		lerp.maxSpeed = navigationUtil.GetSpeed(this);
		if (path == null)
		{
			// With three stations the index runs -1, 0, 1, 2, 0, ...
			nextStationNum = (nextStationNum + 1) % schedulecount;
			currentTargetStation = schedule.NotNull().ElementAt(nextStationNum).NN("?");
			var fallback = (Vector3)tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(currentTargetStation.gameObject);
			// While carrying, the leg heads to the segment's target tile; otherwise it heads to a
			// free tile near the scheduled station.
			var targetpos = currentSegment != null ? (Vector3)currentSegment.targettile : fallback;
			// Snaps the destination to the nearest navigation graph node.
			targetpos = AstarPath.active.NN("Astar").GetNearest(targetpos, NNConstraint.Default).position;
			path = navigationUtil.Path(this, seeker, lerp, targetpos);
			SetPaused(false);
		}
		// Arrival is checked only once the path is computed and the AI agent has taken it.
		if (path != null && path.IsDone() && lerp.hasPath)
		{
			if (lerp.reachedEndOfPath || lerp.remainingDistance < 1.5f)
			{
				if (carrying != null && currentSegment != null)
				{
					Drop(currentSegment.targettile);

					if (currentSegment != null)
					{
						if (currentSegment.targettile != null)
						{
							// Releases the reservation count taken in LoadItemFromStation.
							currentSegment.targettile.reservationCount--;
						}
						logisticsJobManager.FinalizeSegment(currentSegment.job!.item!);
					}
					currentSegment = null;
				}
				// Loads from currentTargetStation, which is the station just reached.
				LoadItemFromStation();
				waituntil = Time.time + 2.0f;
				// Clearing the path lets the first Update after the two-second dwell start the
				// next leg.
				path = null;
				SetPaused(true);
			}
		}
	}

	private void SetPaused(bool p)
	{
		var sca = GetComponent<SimpleAutoAnimationCC>();
		if (sca != null)
		{
			sca.paused = p;
		}
	}

	/// <summary>
	/// Chooses an available segment leaving the current station toward a scheduled station,
	/// preferring the item whose tile holds the fewest items. An item without a tile counts as 99,
	/// so it sorts last. If Begin succeeds, the segment is marked reserved and its target tile's
	/// count is raised. The job's hold on the item and tile is released, this carriage reserves
	/// both, and the item is picked up and moved to CarryPosition.
	/// </summary>
	private void LoadItemFromStation()
	{
		currentSegment = logisticsJobManager.RequestAvailableSegments()
			.Where(s => s != null && 
						s.from == currentTargetStation && 
						schedule.Contains<ILogisticsClient>(s.to) && 
						s.job != null && 
						s.job.item != null)
			.OrderBy(s => s.job!.item.GetTile()?.itemsOnTile.Count() ?? 99)
			.FirstOrDefault();

		if (currentSegment != null)
		{
			if (currentSegment.Begin())
			{
				currentSegment.reserved = true;
				if (currentSegment.targettile != null)
				{
					currentSegment.targettile.reservationCount++;
					var item = currentSegment.job!.item;
					if (item == null)
					{
						logisticsJobManager.CancelJob(currentSegment.job);
						return;
					}
					currentSegment.job.Free(item, currentSegment.targettile);
					this.Reserve(item);
					this.Reserve(currentSegment.targettile);
					Pickup(item);
					if (item != null)
					{
						if (item.transform != null)
						{
							item.transform.localPosition = type.CarryPosition;
							item.transform.localRotation = Quaternion.identity;
						}
					}
				}
			}
			else
			{
				// Begin failed, so the carriage travels this leg empty.
				currentSegment = null;
			}
		}
	}

	/// <summary>
	/// Each arrow starts one unit above the carriage and is hidden while shorter than 3 units,
	/// which is a squared length of 9.
	/// </summary>
	private void UpdateArrows()
	{
		foreach (var arrow in arrows)
		{
			if (arrow == null)
			{
				continue;
			}

			if (this == null)
			{
				throw new NullReferenceException(nameof(transform));
			}

			if (transform == null)
			{
				throw new NullReferenceException(nameof(transform));
			}
			arrow.start = transform.position + Vector3.up;
			arrow.gameObject.SetActive((arrow.start - arrow.end).sqrMagnitude > 9);
		}
	}

	public List<ArrowRenderer> GetArrowList()
	{
		return arrows;
	}

	[NotNull]
	public string StatusText()
	{
		if (!active)
		{
			return "Carriage.Status.Deactivated";
		}

		// Fewer than two stations is the same condition under which Update stops.
		if (GetSchedule().Count < 2)
		{
			return "Carriage.Status.NoSchedule";
		}

		return "Carriage.Status.Okay";
	}

	public void OnFinalize()
	{
		GenerateAutoScheduleIfRequired();
	}

	/// <summary>
	/// Runs only in auto mode with a parent. The schedule becomes the parent, then each carriage
	/// station the parent targets in order, then via SafeAdd every station that targets the parent.
	/// Example: parent P targets A, and B targets P, which gives [P, A, B].
	/// </summary>
	public void GenerateAutoScheduleIfRequired()
	{
		if (autoMode && parentStation != null)
		{
			schedule.Clear();
			schedule.Add(parentStation);
			foreach (var target in parentStation.logisticsTargets)
			{
				if (target is CarriageStationCC station)
				{
					schedule.Add(station);
				}
			}

			foreach (var station in allStations.Where(s => s != null && s.logisticsTargets.Contains(parentStation)))
			{
				if (station != null)
				{
					schedule.SafeAdd(station);
				}
			}
		}
	}

	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		// An empty schedule does not overwrite an already saved list.
		if (schedule.NotNull().Any() || _schedule == null)
		{
			SerializationUtil.MonoBehaviourListToString(schedule, ref _schedule);
		}

		SerializationUtil.MonoBehaviourToString(currentTargetStation, ref _currentTargetStation);
		SerializationUtil.MonoBehaviourToString(parentStation, ref _parentStation);
	}

	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		SerializationUtil.StringToMonoBehaviour(_currentTargetStation, ref currentTargetStation);
		SerializationUtil.StringToMonoBehaviour(_parentStation, ref parentStation);
		// Without a saved list the current schedule stays as it is.
		if (_schedule != null)
		{
			SerializationUtil.StringToMonoBehaviourList(_schedule, schedule);
		}
	}
}
