/*
 * Defines a carriage station and its config, which names the carriage type and how many free
 * carriages to spawn. After finalization the station defers SpawnCarriages to the next frame. That
 * method creates carriages on free tiles nearby and sets itself as their parent, and disabling the
 * station destroys them. The station warns when a carriage schedules it but it has no logistics
 * link in either direction. It can also ask every carriage to rebuild its auto schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Documentation("A station inbetween zeppelins can travel. ", DocumentationAttribute.EInfoType.Building)]
public class CarriageStationInfo : DepotInfo
{
	public override Type InstantiationType => typeof(CarriageStationCC);
	/// <summary>
	/// Looked up through objectTypeRepo.Get when spawning.
	/// </summary>
	[Documentation("Type to spawn as carriage.", DocumentationAttribute.EInfoType.Unspecified)][NotNull] public string CarriageType = "";
	[Documentation("Number of free carriages to spawn.", DocumentationAttribute.EInfoType.Unspecified)] public int FreeCarriages = 1;
}

[Serializable]
public class CarriageStationCC : DepotStorageCC
{
	[Inject][NotNull] private ObjectFactory objectFactory;
	[Inject][NotNull] private ObjectTypeRepo objectTypeRepo;
	
	[Inject][NotNull] private TileEnumerator tileEnumerator;
	
	[Inject][NotNull] private NextFrameManager nextFrameManager;
	[Inject][NotNull] private LogisticsSystem logisticsSystem;
	
	/// <summary>
	/// The shared list of all carriages, while the carriages field holds only those this station
	/// spawned.
	/// </summary>
	[Inject][NotNull] private List<CarriageCC> allCarriages;
	[NotNull] private List<CarriageCC> carriages = new List<CarriageCC>();
	[SerializeField] private List<string> _carriages;

	public override Type BaseType()
	{
		return typeof(CarriageStationCC);
	}

	public override bool TransportByFootInbetweenSimilarTypes()
	{
		return false;
	}

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		objectFactory = injectionFastPath.objectFactory;
		objectTypeRepo = injectionFastPath.objectTypeRepo;
		tileEnumerator = injectionFastPath.tileEnumerator;
		nextFrameManager = injectionFastPath.nextFrameManager;
		logisticsSystem = injectionFastPath.logisticsSystem ?? throw new NullReferenceException(nameof(logisticsSystem));
		allCarriages = injectionFastPath.carriages;
	}

	public override void OnFinalize()
	{
		base.OnFinalize();
		// Spawning waits one frame via the next-frame manager.
		nextFrameManager.Register(SpawnCarriages);
	}

	private void SpawnCarriages()
	{
		// The station may have been destroyed before the deferred call runs.
		if (this == null)
		{
			return;
		}

		if (type is not CarriageStationInfo info)
		{
			Debug.LogException(new Exception("Type " + type.name + " is no CarriageStationInfo."));
			return;
		}
		
		// Both live carriages and saved names count toward the quota, so a loaded save does not
		// spawn extras. Example: with FreeCarriages = 2 and one spawned, one more is created. The
		// loop stops early when no tile is found.
		while (carriages.Count + (_carriages?.Count ?? 0) < info.FreeCarriages)
		{
			var tile = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(gameObject);
			if (tile != null)
			{
				var carriage = objectFactory.Create(objectTypeRepo.Get(info.CarriageType), tile.x, tile.y).GetComponentNotNull<CarriageCC>();
				carriage.parentStation = this;
				carriages.Add(carriage);
			}
			else
			{
				Debug.LogException(new Exception($"No free tile found near {gameObject}"));
				break;
			}
		}
	}

	/// <summary>
	/// Destroys only the carriages this station spawned, and throws on a null entry.
	/// </summary>
	private void OnDisable()
	{
		foreach (var carriage in carriages.NotNull())
		{
			if (carriage == null)
			{
				throw new NullReferenceException(nameof(carriage));
			}
			objectDestroyer.Destroy(carriage.gameObject);
		}
	}

	public override (bool, string) Warning()
	{
		foreach (var carriage in allCarriages)
		{
			if (carriage != null)
			{
				if (carriage.GetSchedule().Contains(this))
				{
					// Warns when this station is in some carriage's schedule yet has no targets
					// and no logistics client targets it.
					if (!logisticsTargets.Any() && !logisticsSystem.logisticsClients.Any(c => c != null && c.GetLogisticsTargets().Contains(this)))
					{
						return (true, "Logistics.Status.CarriageLinkedButNotStation");
					}
				}
			}
		}
		return base.Warning();
	}

	public void UpdateCarriageSchedule()
	{
		foreach (var carriage in allCarriages)
		{
			if (carriage != null)
			{
				carriage.GenerateAutoScheduleIfRequired();
			}
		}
	}

	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		SerializationUtil.MonoBehaviourListToString(carriages, ref _carriages);
	}

	public override void OnDelayedDeserialize()
	{
		base.OnDelayedDeserialize();
		if (_carriages != null)
		{
			// The list is restored only when saved names exist.
			SerializationUtil.StringToComponentList(_carriages, ref carriages);
		}
	}
}
