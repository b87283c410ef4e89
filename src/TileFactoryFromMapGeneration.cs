/*
 * Coroutine that builds a map from the injected generator. It creates a tile for every x,y cell
 * first, then overhangs over the finished tiles, then optionally the generated objects, and fires
 * loading-phase signals to report progress.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using UnityEngine;
using Zenject;
using Signal;

[Bind(Bind.From.New, Bind.As.Single)]
public class TileFactoryFromMapGeneration : AbstractTileFactory {
    [Inject,NotNull]
    AbstractMapGenerator mapGenerator;
    [Inject, NotNull]
    MapInfo mapInfo;

    [NotNull]
	public IEnumerator BuildMap(Boolean spawnObjects = true,Boolean spawnSoil = true,Boolean @yield = true) {

		signalBus.Fire(new LoadingPhaseChanged(localization.Get("LoadingPhase.CreatingMap")));
		yield return null;

		// Generate map using the chosen mapgen
		mapGenerator.Initialize(mapInfo.MapSeed%65437);
        IEnumerator buildMapRoutineTiles = CreateTiles(spawnSoil);
		// With @yield false, each nested routine is drained within a single step instead of being
		// spread over frames.
		while (buildMapRoutineTiles.MoveNext()) {
			if (@yield)
				yield return null;
		}

		overhangFactory.CreateOverhangsForTiles();

        if (spawnObjects) {
            IEnumerator buildMapRoutine = mapGenerator.GenerateObjects();
            while (buildMapRoutine.MoveNext()) {
                if (@yield)
                    yield return null;
            }
        }

    }


	// Tiles - terrain and vegetation
    [NotNull]
	IEnumerator CreateTiles(Boolean spawnSoil) {
		var tilecount = 0;
		for (var x = 0; x < mapSize; x++) {
			for (var y = 0; y < mapSize; y++) {
				// Figure out what kind of tile we are creating
				var tileTypeId = mapGenerator.GetTerrainType(x, y);
				var type = objectTypeRepo.Get(tileTypeId);

                // Create tile
                Tile tile = new Tile(x, y, type,gameObjectManager,unlockChecker,signalBus,positionManager);

                CreateTile(tile, type, spawnSoil);

				tilecount++;
			}

			// Update loading text progress
			if (tilecount % 300 == 0) {
				var progress = Mathf.Round(((float)x * 100) / mapSize);
				signalBus.Fire(new LoadingPhaseChanged(localization.Get("LoadingPhase.GeneratingTiles", progress.ToString())));
				yield return null;
			}
		}
    }


}
