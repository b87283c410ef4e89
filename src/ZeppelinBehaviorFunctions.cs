/*
 * Drives each zeppelin as a coroutine loop. Each pass first resumes the job for an item already
 * marked in transport. It then takes the available segment between two enabled zeppelin stations
 * whose source is nearest, and transports its item, or wanders near its depot when none exists.
 * TransportGood reserves item and target tile, flies over the item, descends, picks up, climbs,
 * flies over the target, descends, drops, finalizes the segment and climbs. Each leg waits on
 * Arrived, and a destroyed zeppelin triggers Abort. Nested enumerators are stepped by hand so the
 * outer coroutine yields once per frame.
 */
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
public class ZeppelinBehaviorFunctions
{
	[NotNull][Inject] private LogisticsJobManager logisticsJobManager;
	[NotNull][Inject] private ObjectPositionManager objectPositionManager;

	public IEnumerator Logic([CanBeNull] ZeppelinCC zeppelin)
	{
		// Delays the first decision by one frame.
		yield return null;
		while (zeppelin != null && zeppelin.gameObject != null)
		{
			if (zeppelin.inTransport != null)
			{
				var job = logisticsJobManager.GetJobForItem(zeppelin.inTransport);
				if (job != null)
				{
					var segment = job.FirstSegment;
					if (segment != null)
					{
						var item = segment.job!.item!;
						if (item == null)
						{
							Debug.LogException(new System.Exception($"Null item for job {job}"));
						}
						zeppelin.inTransport = item;
						// Passes true so the flight to the item is skipped and the pickup starts
						// in place.
						var taskExecute = TransportGood(zeppelin, segment, true);
						while (taskExecute.MoveNext())
						{
							yield return null;
						}

						zeppelin.inTransport = null;
					}
				}
			}
			var stationSegment = logisticsJobManager.RequestAvailableSegments().Where(s =>
				{
					if (s != null)
					{
						if (s.to is ZeppelinStationCC t && t != null && t.enabled)
						{
							if (s.from is ZeppelinStationCC f)
							{
								return f.enabled;
							}
						}
					}
					return false;
				})
				.OrderBy(s => zeppelin.Dist2((s.from as ZeppelinStationCC).NN("s.from"))).FirstOrDefault();
			if (stationSegment != null)
			{
				var item = stationSegment.job!.item;
				if (item == null)
				{
					logisticsJobManager.CancelJob(stationSegment.job);
				}
				else
				{
					// The item is taken if it is free, or if it is reserved by this segment or its
					// job.
					if (item.Available() || item.ReservedBy() == stationSegment || item.ReservedBy() == stationSegment.job)
					{
						zeppelin.inTransport = item;
						if (stationSegment.to == null)
						{
							Debug.Log($"444 = {444}");
						}
						var taskExecute = TransportGood(zeppelin, stationSegment, false);
						while (taskExecute.MoveNext())
						{
							yield return null;
						}
					}
				}

				zeppelin.inTransport = null;
			}
			else
			{
				var taskExecute = Wander(zeppelin);
				while (taskExecute.MoveNext())
				{
					yield return null;
				}
			}
			yield return null;
		}
	}

	[NotNull]
	private IEnumerator Wander([NotNull] ZeppelinCC zeppelin)
	{
		yield return null;
		if (zeppelin == null || zeppelin.depot == null)
		{
			yield break;
		}

		// A random point within ±1 on each axis around the depot, raised to travel altitude,
		// followed by a 2.5 second wait.
		zeppelin.SetTarget(zeppelin.depot.SafePosition() + new Vector3(Random.value * 2 - 1, Random.value * 2 - 1, Random.value * 2 - 1) + Vector3.up * zeppelin.type.Altitude);

		var waitUntil = Time.time + 2.5f;
		while (Time.time < waitUntil)
		{
			yield return null;
		}
	}

	[NotNull]
	private IEnumerator TransportGood([NotNull] ZeppelinCC zeppelin, [NotNull] LogisticsJobSegment segment, bool skippickup)
	{
		var item = segment.job!.item;
		if (item == null)
		{
			Debug.LogException(new System.Exception("Good is null"), zeppelin);
			yield break;
		}
		// A segment that cannot begin has its whole job cancelled.
		if (!segment.Begin())
		{
			logisticsJobManager.CancelJob(segment.job);
			yield break;
		}
		var targettile = segment.targettile;
		if (targettile == null)
		{
			Debug.LogException(new System.Exception("targettile is null"), zeppelin);
			yield break;
		}
		segment.job!.Free(item, targettile);
		segment.reserved = true;
		this.Reserve(item);
		this.Reserve(targettile);
		// Raised here and lowered again right after the drop.
		targettile.reservationCount++;
		if (item.transform == null)
		{
			throw new System.ArgumentNullException(nameof(item.transform));
		}
		if (!skippickup)
		{
			zeppelin.SetTarget(item.transform.position + Vector3.up * zeppelin.type.Altitude);
			while (!Arrived(zeppelin))
			{
				yield return null;
				if (zeppelin == null)
				{
					Abort(item, targettile);
					yield break;
				}
			}
			if (item == null)
			{
				yield break;
			}
			// Descends onto the item, matching its yaw.
			zeppelin.SetTarget(item.transform.position, item.transform.rotation.eulerAngles.y);
			while (!Arrived(zeppelin))
			{
				yield return null;
				if (zeppelin == null)
				{
					Abort(item, targettile);
					yield break;
				}
			}
		}

		if (item == null)
		{
			Debug.LogException(new System.Exception("zeppelin item == null"));
			Abort(item, targettile);
			yield break;
		}

		zeppelin.Pickup(item);
		zeppelin.carriedItem = item;
		zeppelin.SetTarget(item.transform.position + Vector3.up * zeppelin.type.Altitude);
		while (!Arrived(zeppelin))
		{
			yield return null;
			if (zeppelin == null)
			{
				Abort(item, targettile);
				yield break;
			}
		}
		zeppelin.SetTarget((Vector3)targettile + Vector3.up * zeppelin.type.Altitude);
		while (!Arrived(zeppelin))
		{
			yield return null;
			if (zeppelin == null)
			{
				Abort(item, targettile);
				yield break;
			}
		}
		// The final approach uses the rotation the position manager gives for the next item on
		// that tile.
		zeppelin.SetTarget((Vector3)targettile, objectPositionManager.RotationForNextItem(targettile, item));
		while (!Arrived(zeppelin))
		{
			yield return null;
			if (zeppelin == null)
			{
				Abort(item, targettile);
				yield break;
			}
		}
		zeppelin.Drop(targettile);
		logisticsJobManager.FinalizeSegment(item);
		zeppelin.carriedItem = null;
		targettile.reservationCount--;
		zeppelin.SetTarget((Vector3)targettile + Vector3.up * zeppelin.type.Altitude);
		while (!Arrived(zeppelin))
		{
			yield return null;
			if (zeppelin == null)
			{
				Abort(item, targettile);
				yield break;
			}
		}
	}

	private void Abort([CanBeNull] GameObject item, [CanBeNull] Tile targettile)
	{
		if (item != null)
		{
			this.Free(item);
		}
		if (targettile != null)
		{
			this.Free(targettile);
		}
	}

	private bool Arrived([NotNull] ZeppelinCC zeppelin)
	{
		// Counts as arrived within 0.5 units, which is a squared distance of 0.25.
		return (zeppelin.GetTarget() - zeppelin.SafePosition()).sqrMagnitude < 0.25f;
	}
}
