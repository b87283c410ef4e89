/*
 * Places a tile into the shared TileManager.tiles grid and then spawns what belongs on it. That is
 * the type's own model unless its model info says not to, each comma-separated extra type through
 * the simple creator, and, when asked, one object on top through the full object factory.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

public abstract class AbstractTileFactory
{
	[Inject, NotNull] SimpleObjectCreator simpleObjectCreator;
	[Inject, NotNull] protected Localization localization;
	[Inject, NotNull] protected MapSizeInfo mapSize;
	[Inject, NotNull] protected ObjectTypeRepo objectTypeRepo;
	[Inject, NotNull] ObjectFactory objectFactory;
	[Inject, NotNull] protected OverhangFactory overhangFactory;
	[Inject, NotNull] protected UnlockChecker unlockChecker;
	[Inject, NotNull] protected Zenject.SignalBus signalBus;
	[InjectOptional] TileManagerSetup tileManagerSetup = null;
	[Inject, NotNull] protected ObjectPositionManager positionManager;
	[Inject, NotNull] protected GameObjectManager gameObjectManager;
	/// <summary>
	/// Create a tile, resulting in the changes in the world.
	/// Must only be called after all tiles have been rendered.
	/// </summary>
	public void CreateTile([NotNull] Tile t, [NotNull] ObjectType type, bool spawnSoil = false)
	{
		if (t == null)
			throw new ArgumentNullException(nameof(t));
		if (type == null)
			throw new ArgumentNullException(nameof(type));
		// The grid entry is written first and stays even when nothing below spawns.
		TileManager.tiles[t.x, t.y] = t;

		// ReSharper disable once InvertIf
		if (!type.modelInfo.DoNotSpawn)
		{
			// Rotation is 0, 90, 180 or 270 degrees, because integer Random.Range excludes the
			// upper bound 4; FixedRotation on the tile's own type forces 0.
			CreateTile(type, t, t.type.FixedRotation ? 0 : Random.Range(0, 4) * 90);
		}

		if (!string.IsNullOrEmpty(type.baseInfo.AdditionalSpawns))
		{
			var objects = type.baseInfo.AdditionalSpawns.CommaSplit();
			foreach (var o in objects)
			{
				var ot = objectTypeRepo.Get(o);
				simpleObjectCreator.Create(ot, t.x, t.y);
			}
		}

		// Only a call with spawnSoil and a non-empty SpawnOnTop goes on; the top object is placed
		// at the tile type's ChildHeight with a neutral faction.
		if (!spawnSoil || string.IsNullOrEmpty(t.type.SpawnOnTop))
		{
			return;
		}
		var ot2 = objectTypeRepo.Get(t.type.SpawnOnTop);
		var spawn = objectFactory.Create(ot2, t.x, t.y, null, t.type.ChildHeight, Random.Range(0, 4) * 90, -1, Faction.Neutral);
	}

	void CreateTile([NotNull] ObjectType type, [NotNull] Tile tile, float rot)
	{
		simpleObjectCreator.Create(type, tile.x, tile.y, -1, rot);
	}
}
