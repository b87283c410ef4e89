/*
 * A job that moves one item along a path of logistics clients, stored as one segment for each pair
 * of neighboring path nodes, with each segment pointing back at its job. JobInvalid reports a job
 * as broken when any segment has a lost endpoint or a missing edge. On save, the item and segments
 * become strings; on load they are rebuilt, segments are re-linked to the job, and lost tile
 * reservations are restored. LogisticsExt holds helpers on jobs and segments that accept null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// An order to move an item along a path of <see cref="ILogisticsClient"/>s.
/// </summary>
[Serializable]
public class LogisticsJob : ISerializationCallbackReceiver
{
	/// <summary>
	/// List of no nulls.
	/// </summary>
	[NotNull] public List<LogisticsJobSegment> elements = new List<LogisticsJobSegment>();

	[NotNull] public GameObject item;

	public bool started = false;

	/// <summary>
	/// A path of n nodes gives n-1 segments; example: A,B,C gives A→B and B→C. A path with fewer
	/// than two nodes gives no segments, so FirstSegment is null.
	/// </summary>
	public LogisticsJob([NotNull] LogisticsPath path, [NotNull] GameObject item)
	{
		if (path == null) throw new ArgumentNullException("path");
		if (item == null) throw new ArgumentNullException("item");
		this.item = item;
		for (var i = 0; i < path.Count - 1; i++)
		{
			var from = path[i];
			if (from == null) throw new ArgumentNullException("from");
			var to = path[i + 1];
			if (to == null) throw new ArgumentNullException("to");
			elements.Add(new LogisticsJobSegment(from, to, this));
		}
	}

	[CanBeNull]
	public LogisticsJobSegment FirstSegment => elements.Any() ? elements[0] : null;

	/// <summary>
	/// True if an ILogisticsClient got destroyed or a targettile edge got removed.
	/// </summary>
	private bool InvalidElement([CanBeNull] LogisticsJobSegment e)
	{
		// The last check fails when from no longer lists to among its logistics targets.
		return e == null ||
			e.to.IsNull() ||
			e.from.IsNull() ||
			e.to == null ||
			e.from == null ||
			!e.from.GetLogisticsTargets().Contains(e.to);
	}

	/// <summary>
	/// True if any element on the path contains an invalid ILogisticsClient or edge.
	/// </summary>
	public bool JobInvalid()
	{
		return elements.Any(InvalidElement);
	}

	#region serialization

	[SerializeField] private string _item;

	[SerializeField] private string[] _segments;

	public void OnBeforeSerialize()
	{
		SerializationUtil.GameObjectToString(item, ref _item);
		// Each segment is written as its own JSON string.
		_segments = elements.Select(JsonUtility.ToJson).ToArray();
	}

	public void OnAfterDeserialize()
	{
		SerializationUtil.StringToGameObject(_item, ref item);
		// If the item cannot be restored, the method stops and the segments are not rebuilt.
		if (item == null) return;
		if (elements == null) elements = new List<LogisticsJobSegment>();
		elements.Clear();
		if (_segments != null)
			foreach (var a in _segments)
			{
				var logisticsJobSegment = JsonUtility.FromJson<LogisticsJobSegment>(a);
				if (logisticsJobSegment == null)
				{
					throw new NullReferenceException("logisticsJobSegment for " + a);
				}

				// The job link is set here for each segment read back from JSON.
				logisticsJobSegment.job = this;
				elements.Add(logisticsJobSegment);
				// Restore lost reservations.
				if (!logisticsJobSegment.reserved && !logisticsJobSegment.tileReserved &&
					logisticsJobSegment.targettile != null)
				{
					if (item.HasMeta())
						logisticsJobSegment.targettile.incomingObjectType = item.GetObjectType();
					else Debug.LogException(new Exception("Missing meta for " + item.name));
					logisticsJobSegment.tileReserved = true;
				}
			}
	}

	public override string ToString()
	{
		return String.Format("Job {0}, {1}", item, elements.Where(e => e != null).Select(e => e.ToString()).Cat(","));
	}

	#endregion
}

public static class LogisticsExt
{
	public static bool SegmentAvailable([CanBeNull] LogisticsJobSegment s)
	{
		// A segment is available only when it is not reserved.
		return s != null && !s.reserved;
	}

	public static bool JobAvailable([CanBeNull] LogisticsJob j)
	{
		return j != null && j.item != null && j.item.Available();
	}

	[CanBeNull]
	public static LogisticsJobSegment NextSegment([CanBeNull] LogisticsJob j)
	{
		if (j == null) return null;

		// The next segment is always the first in the list; an empty job gives null.
		return j.elements.FirstOrDefault();
	}
}
