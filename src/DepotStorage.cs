/*
 * Keeps a list of a building's storage tiles parsed from a coordinate string and answers which
 * tiles can still accept an item type and which items are stored. Before Init runs, every query
 * sees an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

[Bind(Bind.From.New, Bind.As.Transient, true, null, null, 63, false)]
public class DepotStorage
{
	[NonSerialized, NotNull, ItemNotNull]
	public readonly List<Tile> allTiles = new List<Tile>();

	[NotNull]
	public IEnumerable<Tile> AvailableTiles([CanBeNull] ObjectType type)
	{
		if (type == null || null == allTiles)
		{
			return new Tile[] {};
		}

		// Filtered lazily, so results reflect tile state when enumerated; tiles with a hopper are
		// excluded.
		return allTiles.Where(delegate(Tile t)
		{
			return t != null && t.hopper == null && t.CanTakeOneMoreOf(type);
		});
	}

	[NotNull]
	[ItemNotNull]
	public IEnumerable<GameObject> StoredItems()
	{
		return allTiles.Where(delegate(Tile t)
		{
			return t != null;
		}).SelectMany(t => t.itemsOnTile);
	}

	[CanBeNull]
	Tile GetTile([NotNull] GameObject go, string s)
	{
		if (s == null)
		{
			throw new NullReferenceException("s");
		}

		float x = s.Split(',')[0].NN("?").ToFloat();
		float y = s.Split(',')[1].NN("?").ToFloat();
		return go.GetTileRelativeToBuilding(x, y);
	}

	public bool initialized;

	public void Init([NotNull] GameObject go, [NotNull] string tiles)
	{
		if (go == null)
		{
			throw new ArgumentNullException("go");
		}

		if (tiles == null)
		{
			throw new ArgumentNullException("tiles");
		}

		// Clearing first lets a repeated Init replace the tiles; "0,0;1,0" yields two entries, an
		// entry with no comma throws, and tiles that fail to resolve stay as null entries that the
		// queries skip.
		allTiles.Clear();
		allTiles.AddRange(tiles.Split(';').Select(delegate(string s)
		{
			return GetTile(go, s);
		}));

		initialized = true;
	}
}
