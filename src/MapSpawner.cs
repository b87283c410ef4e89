/*
 * Spawns objects into the world at chosen tiles. DoSpawn picks a free spot near the requested
 * position, creates the object with a random quarter-turn rotation, grows plants, and optionally
 * surrounds it with a cluster of the same type. Placement rules come from the type's SpawnerInfo
 * or from a lazily built default. getValidPosition tries random candidates and isPositionValid
 * checks the footprint, actors and occupancy. Unity's global Random is seeded from the map seed at
 * injection, so Random.Range rolls follow from that seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

[Bind]
public class MapSpawner
{
	[NotNull] readonly Random r = new Random();
	SpawnerInfo _NullType;
	[Inject, NotNull] ObjectFactory objectFactory;
	[Inject, NotNull] ObjectTypeRepo otr;
	[Inject, NotNull] TileEnumerator tileEnumerator;
	[Inject, NotNull] TileUtil tileUtil;
	[Inject, NotNull] BuildUtil buildUtil;
	[Inject, NotNull] DiContainer diContainer;
	[Inject, NotNull] AbstractMapGenerator mapgenerator;
	[Inject, NotNull] CampaignProgress campaignProgress;
	[Inject, NotNull, ItemNotNull] List<ActorCC> actors;

	[Inject]
	void Init([NotNull] MapInfo mapInfo)
	{
		Random.InitState(mapInfo.MapSeed);
	}

	[NotNull]
	public SpawnerInfo GetNullType()
	{
		if (_NullType == null)
		{
			_NullType = diContainer.Instantiate<SpawnerInfo>();
			// The default requires a walkable tile; 2, 3 and 4 are kept as its spawn levels.
			_NullType.SpawnLevels = new[] { 2, 3, 4 };
			_NullType.RequireWalkable = true;
		}
		return _NullType;
	}

	/// <summary>
	/// Actually spawns objects in the world.
	/// </summary>
	/// <param name="position">Location from manhattan mapping</param>
	/// <param name="type">Spawn type</param>
	/// <param name="alsoSpawnCluster">if true, also spawns this type's spawn cluster</param>
	[NotNull]
	public IEnumerable<GameObject> DoSpawn(Vector2 position, [NotNull] ObjectType type, Faction faction = Faction.Neutral, bool alsoSpawnCluster = true, bool ignoreSpawnerinfo = false)
	{
		if (type == null)
			throw new ArgumentNullException(nameof(type));
		var spawnlist = new List<GameObject>();
		var spawnerInfo = GetNullType();
		if (!ignoreSpawnerinfo && type.CI<SpawnerInfo>() != null)
		{
			spawnerInfo = type.CI<SpawnerInfo>();
		}
		if (spawnerInfo == null)
			throw new NullReferenceException(nameof(spawnerInfo));

		int px;
		int py;
		// The first placement searches within spread 3 of the rounded position and skips the
		// spawn-frequency check; if all 100 tries fail, the object is still created at the rounded
		// position.
		if (!getValidPosition(spawnlist, type, spawnerInfo, out px, out py, Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), 3, false, true, ignoreSpawnerinfo))
		{
			Debug.LogWarning("Failed: No spawn position found for " + type.name);
			px = Mathf.RoundToInt(position.x);
			py = Mathf.RoundToInt(position.y);
		}

		var go = CreateObjectInWorld(type, px, py, faction);
		spawnlist.Add(go);

		if (alsoSpawnCluster)
		{
			SpawnCluster(type, spawnlist, px, py, faction);
		}

		return spawnlist;
	}

	GameObject CreateObjectInWorld([NotNull] ObjectType type, int cx, int cy, Faction faction)
	{
		// random rotation
		var rotz = Random.Range(0, 4) * 90;
		// A FixedRotation of -1 means random; any other value replaces the roll.
		if (type.spawnerInfo != null && type.spawnerInfo.FixedRotation != -1)
		{
			rotz = type.spawnerInfo.FixedRotation;
		}

		// create in world
		var newpos = buildUtil.ToActualPosition(new Vector3(cx, 0, cy), Quaternion.Euler(0, rotz, 0), type);
		var go = objectFactory.Create(type, newpos.x, newpos.z, null, 0, rotz, -1, faction);

		// grow if possible
		var pcc = go.GetComponent<PlantCC>();
		if (pcc == null)
			return go;
		pcc.Grow(1000, false);

		return go;
	}

	void SpawnCluster([NotNull] ObjectType type, [NotNull] List<GameObject> spawnlist, int cx, int cy, Faction faction)
	{
		var si = type.CI<SpawnerInfo>();
		if (si == null)
			return;
		// DoSpawn has already placed one object, so a realized cluster size of 5 adds 4 more;
		// failed searches are skipped, so clusters can end up smaller.
		var amount = si.SpawnClusterSize.RealizeInt() - 1;
		for (var i = 0; i < amount; i++)
		{
			int px, py;
			if (!getValidPosition(spawnlist, type, type.CI<SpawnerInfo>() ?? GetNullType(), out px, out py, cx, cy, si.SpawnClusterExtent, si.SpawnCohesive, false))
			{
				continue;
			}
			var go = CreateObjectInWorld(type, px, py, faction);
			spawnlist.Add(go);
		}
	}

	/// <summary>
	/// calculate proper position
	/// </summary>
	/// <returns>true if a valid position was found</returns>
	bool getValidPosition([NotNull] List<GameObject> spawnlist, [NotNull] ObjectType otype, [NotNull] SpawnerInfo type, out int ox, out int oy, int basex, int basey, int clusterextent, bool cohesive, bool ignorespawnfreq, bool ignoreSpawnerinfo = false)
	{
		ox = oy = 0;

		for (var i = 0; i < 100; i++)
		{
			// Cohesive clusters step one tile east, west, north or south from a random
			// already-spawned object, which keeps the cluster connected. This needs a non-empty
			// list, and DoSpawn adds the first object before SpawnCluster runs.
			if (cohesive)
			{
				if (spawnlist.Count == 0)
					throw new ArgumentException("Spawnlist has size 0");
				var o = spawnlist.Random();
				if (o == null)
					throw new NullReferenceException(nameof(o));
				if (o.transform == null)
					throw new NullReferenceException(nameof(o) + ".transform");
				var dir = Random.Range(0, 4);
				ox = Mathf.RoundToInt(o.transform.position.x) + new[] { 1, -1, 0, 0 }[dir];
				oy = Mathf.RoundToInt(o.transform.position.z) + new[] { 0, 0, 1, -1 }[dir];
			}
			else
			{
				// Otherwise both coordinates are drawn from a gaussian around the base, with
				// clusterextent as the spread.
				ox = r.NextGaussianInt(basex, clusterextent);
				oy = r.NextGaussianInt(basey, clusterextent);
			}

			var ti = mapgenerator.GetTerrainTileInfo(new Vector2(ox, oy));
			if (!ignorespawnfreq && type.CalcSpawnFrequency(ti, null, campaignProgress.Tier) < 0.0001f)
				continue;
			var ti2 = otype.CI<SpawnerInfo>();
			// This per-type CanSpawnOn check runs only when the frequency check was skipped. So
			// each candidate passes one of the two terrain filters unless ignoreSpawnerinfo is set
			// or the type has no SpawnerInfo.
			if (!ignoreSpawnerinfo && ti2 != null && ignorespawnfreq && !ti2.CanSpawnOn(ti))
			{
				continue;
			}
			var size = otr.Get(otype.name).baseInfo.Size;
			{
				if (!isPositionValid(ox, oy, size, type))
					continue;
			}
			return true;
		}

		return false;
	}

	public bool isPositionValid(int x, int y, int size, [NotNull] SpawnerInfo type)
	{
		if (type == null)
			throw new ArgumentNullException(nameof(type));
		if (type.NeedsToBeOnShore && !tileEnumerator.IsOnShore(x, y))
			return false;
		// Tiles within radius size-1 must all exist; a null tile lies outside the map and rejects
		// the spot.
		foreach (var tile in tileEnumerator.TilesAround(x, y, size - 1, true))
		{
			if (tile == null) // outside of map
				return false;
			if (actors.Any(a => tileUtil.OnTile(tile, a))) // no actors on tile
				return false;
			if (!type.CanSpawnOnOtherItems && !tile.Free()) // no objects on tile
				return false;
			if (!type.CanSpawnScenery(tile))
				return false;
			if (type.RequireWalkable && !tile.type.Walkable)
				return false;
			if (type.RequireLevel != -1 && tile.type.Level != type.RequireLevel)
				return false;
		}

		// A second pass over the size square allows off-map tiles but rejects any tile with
		// something on it.
		if (!type.CanSpawnOnOtherItems)
		{
			foreach (var potTile in tileEnumerator.TilesAroundSquare(x, y, size))
			{
				if (potTile == null) // outside of map
					continue;
				if (potTile.stuffOnTile.Any())
					return false;
			}
		}

		return true;
	}
}
