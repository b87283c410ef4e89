/*
 * Represents one leg of a LogisticsJob, moving the job's item from one client to another. Begin
 * picks a target tile at the destination and reserves it, and End releases it through the job.
 * Because from and to are not serialized, their GameObject names are saved instead and resolved
 * back to clients in a delayed pass after loading.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

using System.Collections.Generic;

[Serializable]
public class LogisticsJobSegment : ISerializationCallbackReceiver {

	public bool ByFoot => ByFootStatic(from, to);

	/// <summary>
	/// A stockpile zone at either end means transport by foot, and a source that is not an IPicker
	/// means not. Otherwise the leg is by foot when the base types differ or the picker allows it
	/// between similar types, as long as the picker is not using conveyor logistics. For example, a
	/// conveyor picker returns false even between different types.
	/// </summary>
	public static bool ByFootStatic([NotNull] ILogisticsClient from, [NotNull] ILogisticsClient to)
	{
		if (to == default || from == default) return false;
		if (to is StockpileZoneCC || from is StockpileZoneCC) return true;
		if (!(from is IPicker picker)) return false;

		return ((to.BaseType() != from.BaseType() || picker.TransportByFootInbetweenSimilarTypes()) && !picker.GetConveyorLogistics());
	}

	public LogisticsJobSegment([NotNull] ILogisticsClient from, [NotNull]ILogisticsClient to, [NotNull] LogisticsJob job)
	{
		if (from == default) throw new ArgumentNullException(nameof(from));
		if (to == default) throw new ArgumentNullException(nameof(to));
		if (job == default) throw new ArgumentNullException(nameof(job));

		this.from = from;
		this.to = to;

		this.job = job;
	}

	[Inject, NotNull, ItemNotNull] List<ILogisticsClient> clients;
	[NonSerialized, NotNull] public ILogisticsClient from;
	[NonSerialized, NotNull] public ILogisticsClient to;
	[CanBeNull]
	public ILogisticsClient nextTarget {
		get 
		{
			if (job == null) return default;
			if (!job.elements.Contains(this)) return default;
			var thisindex = job.elements.IndexOf(this);
			if (job.elements.Count <= thisindex + 1)
				return default;
			return job.elements[thisindex + 1]?.to;
		}
	}
	[NonSerialized, NotNull] public LogisticsJob job;
	public Tile targettile;
	public bool reserved;
	[NonSerialized]
	public bool tileReserved;
	bool begun;

	[UnityEngine.SerializeField]
	private Vector3 _targettile;
	[UnityEngine.SerializeField, CanBeNull]
	private string _from;
	[UnityEngine.SerializeField, CanBeNull]
	private string _to;

	public override string ToString()
	{
		return $"({job.item} {from}→{to}@{targettile})";
	}

	public bool Begin()
	{ 
		// started is set even when this call then returns false.
		job.started = true;
		// A repeated call keeps the tile chosen earlier.
		if (begun) return true;

		if (to == null) return false;
		
		var tile = to.AvailableTileForLogisticsSystem(job.item, nextTarget);

		if (tile == null)
		{
			// Returning false leaves the segment not begun, so a later Begin can try again.
			return false;
		}

		targettile = tile;
	    
		begun = true;
	    
		ReserveStuff(false);

		return true;
	}

	/// <summary>
	/// Tags targettile with the next target and the incoming item type at most once, guarded by the
	/// reserved and tileReserved flags. The safe branch reserves through ReserveSafe and may skip
	/// the tile. The other branch reserves the item only if it is available and throws when there
	/// is no tile.
	/// </summary>
	void ReserveStuff(bool safe)
	{
		if (job.item == default || !job.item.HasMeta())
		{
			Debug.LogException(new Exception($"No meta for {job.item}."));
			return;
		}
		if (safe)
		{
			job.ReserveSafe(job.item);

			if (reserved || tileReserved || targettile == default)
			{
				
			}
			else
			{
				targettile.logisticsTarget = nextTarget;
				targettile.incomingObjectType = job.item.GetObjectType();
				reserved = true;
				Debug.Log($"targettile.reservationCount = {targettile.reservationCount}");
			}
		}
		else
		{
			if (job.item.Available())
			{
				job.Reserve(job.item);
			}
			if (targettile == default) throw new NullReferenceException(nameof(targettile));
			if (reserved || tileReserved)
			{

			}
			else
			{
				targettile.logisticsTarget = nextTarget;
				targettile.incomingObjectType = job.item.GetObjectType();
				tileReserved = true;
			}
		}
	}

	public void End()
	{
		job.Free(job.item, targettile);
	}

	public void OnBeforeSerialize()
	{
		// Clients are stored by GameObject name and the tile by its position.
		_targettile = targettile;
		_from = from?.GetGameObjectName();
		_to = to?.GetGameObjectName();
	}
	public void OnAfterDeserialize()
	{
		// Injection supplies the clients list that the delayed step searches.
		this.Inject();
		targettile = TileManager.Get(_targettile);
		// Client names are resolved later in OnDelayedDeserialize, not inside this Unity callback.
		DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);
	}
	void OnDelayedDeserialize()
	{
		try
		{
			if (!String.IsNullOrEmpty(_from))
			{
				// SingleOrDefault throws if two clients share the name, and that error is caught
				// and logged below.
				var tempfrom = clients.SingleOrDefault(c => c.GetGameObjectName() == _from);
				if (tempfrom == null) throw new Exception($"from {_from} not found, {clients.Count} clients present.");
				from = tempfrom;
			}
			if (!String.IsNullOrEmpty(_to))
			{
				var tempto = clients.SingleOrDefault(c => c.GetGameObjectName() == _to);
				if (tempto == null) throw new Exception($"to {_to} not found, {clients.Count} clients present.");
				to = tempto;
			}
		}
		catch (Exception e)
		{
			Debug.LogException(new Exception("Error deserializing logistics job " + _from + "-" + _to, e));
		}
	}
}
