/*
 * Chooses a model variant for a piece that links only front and back. It checks the tiles one step
 * ahead of and behind the source's facing and maps the two occupancy flags to variants 0 to 3. A
 * tile is occupied when any item of the subclass's collection stands on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[NotAffectedByConstructionJob]
public abstract class TwoWayLookProcessor<T> where T : Component
{
	[NotNull]
	public abstract IEnumerable<T> GetCollection();

	public bool IsTileOccupied([NotNull] Component source, int dx, int dy)
	{
		return GetComponentAt(source, dx, dy) != null;
	}

	[CanBeNull]
	public Component GetComponentAt([NotNull] Component source, int dx, int dy)
	{
		return GetCollection().FirstOrDefault(delegate(T r)
			{
				var component = (Component)r;
				// Matches by tile, so the first collection item on the offset tile wins, the
				// source itself included when dx and dy are both 0.
				return TileManager.Get(in component) == TileManager.Get(in source, dx, dy);
			}
		);
	}

	public struct Look
	{
		public int var;
	}

	public virtual Look GetLook([NotNull] Component source)
	{
		if (source == null)
			throw new ArgumentNullException(nameof(source));
		var tr = source.transform;
		if (tr == null)
			throw new ArgumentNullException("transform");
		// Rounded per axis; yaw 90 gives forward (1,0,0), so front is x+1 and back is x-1.
		var forward = tr.rotation * Vector3.forward;
		var ocF = IsTileOccupied(source, Mathf.RoundToInt(forward.x), Mathf.RoundToInt(forward.z));
		var ocB = IsTileOccupied(source, Mathf.RoundToInt(-forward.x), Mathf.RoundToInt(-forward.z));

		int var;
		if (!ocF && !ocB)
		{
			// No neighbors
			var = 0;
		}
		else if (!ocF && ocB)
		{
			// Behind neighbor
			var = 1;
		}
		else if (ocF && !ocB)
		{
			// Front neighbor
			var = 2;
		}
		else
		{
			// Both neighbors
			var = 3;
		}

		return new Look()
		{
			var = var
		};
	}
}
