/*
 * Base for placement rules that inspect a tile offset from a footprint origin. Check turns the
 * offset by rotation + 90 degrees about the vertical axis, rejects targets that already hold
 * objects, and otherwise defers to the given predicate.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public abstract class BuildingPlacementEvaluator {
	public bool Check([CanBeNull] Tile? tile, int rotation, Vector3 diff, [NotNull] Func<Tile, bool> func) {
		if(tile == null) {
			return false;
		}

		if(func == null) {
			throw new ArgumentNullException(nameof(func));
		}

		Vector3 v = tile + Quaternion.AngleAxis(rotation + 90, Vector3.up) * diff;
		Tile check = TileManager.Get(v);
		if(check != null && check._stuffOnTile.Any()) {
			return false;
		}

		// When the offset leaves the map, check is null and the predicate receives null.
		return func(check);
	}

	/// <summary>
	/// A missing tile counts as water.
	/// </summary>
	public bool IsWater([CanBeNull] Tile? tile) {
		return tile == null || tile.type.Water;
	}
}
