/*
 * A station depot whose crane moves items between its storage and the wagons of trains parked on
 * its tracks. Registering a train holds its locomotive at the station and unlocks its cargo. Each
 * call to CreateJob first releases trains that have nothing left to do here, then tries unloading,
 * then loading, then the base entry and exit jobs. Registered trains are saved by locomotive
 * object name and rebuilt from the injected locomotive list after load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

[Serializable]
public class TrainStationCC : DepotStorageCC, INeedsNoRoadConnection
{
	/// <summary>
	/// Only the runtime list; it is persisted through _registeredTrains by locomotive name.
	/// </summary>
	[NonSerialized]
	[NotNull]
	public List<Train> registeredTrains = new List<Train>();

	/// <summary>
	/// Stays null until LateInit has run.
	/// </summary>
	public List<TrainStationPlatformInfo> platforms;
	
	[Inject][NotNull] private TrainStationPlatformInfoBuilder platformInfoBuilder;
	[Inject][NotNull][ItemNotNull] private List<LocomotiveCC> locomotives;
	[Inject][NotNull] private LogisticsJobManager logisticsJobManager;
	[Inject][NotNull] private LogisticsSystemStatusUtil statusUtil;
	[Inject][NotNull] private TileEnumerator tileEnumerator;
	/// <summary>
	/// When true, SendAwayTrain keeps a train here until it is fully loaded, even if nothing more
	/// is available to load.
	/// </summary>
	public bool FullLoad;
	
	#region interface
	
	public override bool TransportByFootInbetweenSimilarTypes()
	{
		return false;
	}

	#endregion

	#region injection

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		platformInfoBuilder = injectionFastPath.platformInfoBuilder;
		locomotives = injectionFastPath.locomotives;
		// Only these two dependencies are checked; the others are copied as given.
		if (injectionFastPath.logisticsJobManager == null) throw new NullReferenceException("injectionFastPath.logisticsJobManager");
		if (injectionFastPath.statusUtil == null) throw new NullReferenceException("injectionFastPath.statusUtil");
		logisticsJobManager = injectionFastPath.logisticsJobManager;
		statusUtil = injectionFastPath.statusUtil;
		tileEnumerator = injectionFastPath.tileEnumerator;
		// The platform list is built on the next frame, so it is null until then.
		injectionFastPath.nextFrameManager.Register(LateInit);
	}
	
	#endregion

	[NotNull][ItemNotNull]
	public IEnumerable<TrackCC> GetTracks()
	{
		if (this == null) throw new NullReferenceException("this");
		if (gameObject == null) throw new NullReferenceException("gameObject");
		// Lazy query from covered tiles to the objects on them to their TrackCC components, with
		// nulls dropped at each stage; it is re-run on every enumeration.
		return 
			tileEnumerator.GetCoveredTiles(gameObject)
			.Where(t => t != null)
			.SelectMany(e => e.stuffOnTile)
			.Where(t => t != null)
			.Select(s => s.GetComponent<TrackCC>())
			.Where(t => t != null)
			;
	}

	public override System.ValueTuple<bool, string> Warning()
	{
		return statusUtil.Warning(this, true);
	}
	
	/// <summary>
	/// No duplicate check, so registering the same train twice adds it to the list twice.
	/// </summary>
	public void RegisterTrain([NotNull] Train train)
	{
		registeredTrains.Add(train);
		train.locomotive.waitAtStation = true;
		train.UnlockCargo();
	}

	void UnregisterTrain([NotNull] Train train)
	{
		// Throws for a train not in the list.
		if (!registeredTrains.Contains(train)) throw new Exception("Train not registered.");
		registeredTrains.Remove(train);
		train.locomotive.waitAtStation = false;
		train.LockCargo();
	}

	private void LateInit()
	{
		platforms = platformInfoBuilder.Build((TrainStationInfo) type, this);
	}
	
	/// <summary>
	/// Each step runs only if the previous one returned null, so unloading always takes priority
	/// over loading.
	/// </summary>
	protected override Depot.AbstractCraneJob CreateJob()
	{
		var job = SendAwayProcessedTrains();
		if (job == null) job = GenerateUnloadJob();
		if (job == null) job = GenerateLoadJob();
		if (job == null) job = GenerateEntryJob();
		if (job == null) job = GenerateExitJob(0f, 0f);
		return job;
	}

	[NotNull]
	public IEnumerable<LogisticsJobSegment> AvailableToTransferByTrain()
	{
		// Segments that start here and end at another station, minus any whose item is already
		// cargo on a registered train.
		return
			logisticsJobManager.RequestAvailableSegments()
			.Where(s => s.IsNotNull() && s.@from == this && s.to is TrainStationCC)
			.Where(s => !registeredTrains.Any(t => t != null && t.Cargo.Contains(s.job.item)) )
			;
	}

	[NotNull]
	public IEnumerable<LogisticsJobSegment> AvailableToTransferByTrain([NotNull] Train train)
	{
		// Narrows to segments whose destination is on this train's schedule and whose item lies on
		// one of this station's storage tiles.
		return
			AvailableToTransferByTrain()
			.Where(s =>
				s != null &&
				s.job.item != null &&
				train.GetSchedule().Contains(s.to) &&
				storage.allTiles.Contains(TileManager.GetNotNull(s.job.item))
			);
	}
	
	[CanBeNull]
	Depot.DepotCraneTransportJob GenerateLoadJob()
	{
		if (this == null) return null;
		foreach (var train in registeredTrains)
		{
			if (train == null) continue;
			var wagon = train.AvailableWagon(this);
			var segment = AvailableToTransferByTrain(train).FirstOrDefault();
			// Only the first available segment per train is considered; trains are tried in
			// registration order.
			if (wagon != null && wagon.transform != null && segment != null && crane != null)
			{
				var item = segment.job.item;
				if (item != null && segment.Begin())
				{
					// Once Begin succeeds, the item is freed from its job and the train is
					// reserved until the crane's OnFinish frees it.
					segment.job.Free(item);
					this.Reserve(train);
					if (transform != null && item.transform != null)
					{
						Tile tile = wagon.GetTile();
						if (tile != null && wagon.transform != null)
						{
							// pickup, crane move, wait, drop
							return new Depot.DepotCraneTransportJob(
								crane,
								item,
								targetTile: tile,
								targetPosition: wagon.transform.position + (Vector3.up * 6f) / 12f,
								OnFinish: () => this.Free(train),
								targetRotation: transform.rotation.eulerAngles.y + 90f
							);
						}
					}
				}
			}
		}
		return null;
	}
	
	[CanBeNull]
	Depot.DepotCraneTransportJob GenerateUnloadJob()
	{
		foreach (var train in registeredTrains)
		foreach (var cargo in 
			train.Cargo
				.Where(CanUnloadCargoHere)
		)
		{
			if (cargo == null) continue;
			var job = logisticsJobManager.GetActiveJob(cargo);
			var segment = job?.FirstSegment;
			var type = cargo.GetObjectType();
			// An active job's segment supplies the target tile; without one, the first free
			// storage tile for the cargo's type is used.
			var freeStorageTile = segment?.targettile ?? storage.AvailableTiles(type).FirstOrDefault();
			if (freeStorageTile != null && crane != null && cargo.transform != null)
			{
				if (segment != null)
				{
					segment.job.Free(cargo);
					// The segment's reservation on its target tile is released here.
					if (segment.targettile != null) segment.targettile.reservationCount--;
				}
				else train.Free(cargo);
				this.Reserve(train);
				return new Depot.DepotCraneTransportJob(crane, cargo, freeStorageTile, null, () =>
				{
					if (segment != null) logisticsJobManager.FinalizeSegment(cargo);
					this.Free(train);
				},
					targetHeightAddition: objectType.baseInfo.AddHeightForItems * cargo.transform.localScale.y
				);
			}
		}
		return null;
	}

	public bool CanUnloadCargoHere([CanBeNull] GameObject item)
	{
		if (item == null) return false;
		// The item must lie on a tile that carries one of this station's tracks.
		if (!GetTracks().Any(t => t.GetTile() == item.GetTile())) return false;
		var segment = logisticsJobManager.GetActiveJob(item)?.FirstSegment;
		return segment == null || segment.to as TrainStationCC == this;
	}

	[CanBeNull]
	Depot.AbstractCraneJob SendAwayProcessedTrains()
	{
		// ToList snapshots the trains, because UnregisterTrain removes them from the list being
		// iterated.
		foreach (var train in registeredTrains.Where(SendAwayTrain).ToList())
		{
			UnregisterTrain(train);
		}

		// Always null, so CreateJob moves on to unloading.
		return null;
	}

	public bool SendAwayTrain([NotNull] Train t)
	{
		// A train stays while it has cargo to unload here, or while loadable segments exist and it
		// is not full.
		if (t.Cargo.Any(CanUnloadCargoHere)) return false;
		if (AvailableToTransferByTrain(t).Any() && !t.FullyLoaded(this)) return false;
		if (FullLoad && !t.FullyLoaded(this)) return false;
		return true;
	}
	
	[NotNull]
	private Train LocomotiveNameToTrain([NotNull] string lname)
	{
		if (lname == null) throw new ArgumentNullException(nameof(lname));
		// Single throws if no locomotive has this name or if more than one does.
		var loc = locomotives.Single(l => l != null && l.gameObject != null && l.gameObject.name == lname);
		if (loc == null) throw new NullReferenceException("loc");
		// The locomotive may not have rebuilt its train yet, so its delayed deserialization is
		// forced here.
		if (loc.train == null) loc.OnDelayedDeserialize();
		var train = loc.train;
		if (train == null) throw new NullReferenceException("train");
		return train;
	}

	[SerializeField]
	private List<string> _registeredTrains;
	
	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		// Trains whose locomotive or its object is gone are dropped from the saved names.
		_registeredTrains =
			registeredTrains
				.Where(e => e != null && e.locomotive != null && e.locomotive.gameObject != null)
				.Select(t => t.locomotive.gameObject.name).ToList();
	}
	
	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		// With no saved names, the current list is kept.
		if (_registeredTrains != null) registeredTrains = _registeredTrains.Select(LocomotiveNameToTrain).ToList();
	}
}
