/*
 * Chooses a model variation and Y rotation for a tile piece from which of its four neighbors are
 * occupied. GetLook tests left, right, up and down with IsTileOccupied. By default that asks
 * whether a member of GetCollection sits on the offset tile. The 16 combinations map to variation
 * 0 for none, 1 for one neighbor, 2 for two opposite, 3 for two adjacent, 4 for three and 5 for
 * four. Each also gets a rotation in degrees. Subclasses supply the collection and may widen what
 * counts as occupied.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[NotAffectedByConstructionJob]
public abstract class FourWayLookProcessor<T> where T : Component
{
	/// <summary>
	/// var indexes the prefab variation; rot is the Y angle in degrees.
	/// </summary>
	public struct Look
	{
		public int var;
		public int rot;
	}

	[NotNull, ItemNotNull]
	public abstract IEnumerable<T> GetCollection();
	
	public virtual bool IsTileOccupied([NotNull] Component source, int dx, int dy)
	{
		return source != null && GetComponentAt(source, dx, dy) != null;
	}
	
	[CanBeNull]
	private Component GetComponentAt([NotNull] Component source, int dx, int dy)
	{
		// Linear scan comparing tiles, run once per direction.
		return GetCollection().FirstOrDefault(r => r != null && TileManager.Get(r) == TileManager.Get(source, dx, dy));
	}

	public Look GetLook([NotNull] Component source)
	{
		if (source == null)
		{
			throw new System.ArgumentNullException(nameof(source));
		}

		var left  = IsTileOccupied(source, -1,  0);
		var right = IsTileOccupied(source,  1,  0);
		var up    = IsTileOccupied(source,  0,  1);
		var down  = IsTileOccupied(source,  0, -1);

		var x = 0;
		var y = 0;
		// Every combination has a branch, so the initial 0/0 is left only when no neighbor exists.
		// For example, right and down alone give var 3 with rot 0.
		if (!left && !right && !up && !down)
		{
			x = 0;
		}
		else if (!left && !right &&  up && !down)
		{
			x = 1;
			y = 0;
		}
		else if (!left && !right && !up &&  down)
		{
			x = 1;
			y = 180;
		}
		else if (!left &&  right && !up && !down)
		{
			x = 1;
			y = 90;
		}
		else if ( left && !right && !up && !down)
		{
			x = 1;
			y = 270;
		}
		else if (!left && !right &&  up &&  down)
		{
			x = 2;
			y = 0;
		}
		else if ( left &&  right && !up && !down)
		{
			x = 2;
			y = -90;
		}
		else if ( left && !right &&  up && !down)
		{
			x = 3;
			y = 180;
		}
		else if (!left &&  right &&  up && !down)
		{
			x = 3;
			y = 270;
		}
		else if (!left &&  right && !up &&  down)
		{
			x = 3;
			y = 0;
		}
		else if ( left && !right && !up &&  down)
		{
			x = 3;
			y = 90;
		}
		else if (!left &&  right &&  up &&  down)
		{
			x = 4;
			y = 0;
		}
		else if ( left &&  right && !up &&  down)
		{
			x = 4;
			y = 90;
		}
		else if ( left && !right &&  up &&  down)
		{
			x = 4;
			y = 180;
		}
		else if ( left &&  right &&  up && !down)
		{
			x = 4;
			y = 270;
		}
		else if ( left &&  right &&  up &&  down)
		{
			x = 5;
			y = 0;
		}

		return new Look { var = x, rot = y };
	}
}
