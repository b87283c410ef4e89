/*
 * Builds the map as a coroutine from a flat array of object type names, one per tile. It fires
 * loading signals for progress and yields every second column so loading is spread over frames.
 * Overhangs are created once all tiles exist.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class TileFactoryFromFile : AbstractTileFactory
{
	//Loading Map From file
	public IEnumerator BuildTilesFromStringArray([NotNull] string[] tiles)
	{
		if (tiles == null)
			throw new ArgumentNullException(nameof(tiles));
		
		signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get("LoadingPhase.CreatingMap")), null);
		yield return null;
        
        int i = 0;
        
        // The array must hold exactly one name per tile; otherwise nothing is built.
        if (tiles.Length != mapSize * mapSize)
        {
            throw new Exception($"Invalid tile length {tiles.Length} with map size {mapSize}.");
        }

        for (int x = 0; x < mapSize; x++)
		{
			for (int y = 0; y < mapSize; y++)
			{
                // Index i runs with x outer and y inner, so tiles[x * mapSize + y] is tile (x, y).
                var terrain = tiles[i++];
                if (terrain == null)
				    throw new ArgumentNullException(nameof(terrain)); 
				    
				var type = objectTypeRepo.Get(terrain);
                if (type == null)
                    throw new NullReferenceException("type: " + terrain);
                
                var tile = new Tile(x, y, type, gameObjectManager, unlockChecker, signalBus, positionManager);

                CreateTile(tile, type);
			}

			if (x % 8 == 0)
			{
				// Percent of columns done; for example, x = 24 with mapSize 96 reports 25. It is
				// reported every eighth column.
				signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get("LoadingPhase.GeneratingTiles",  new[] {(Mathf.Round(100f * x / mapSize)).ToString(),})), null);
			}

			if (x % 2 == 0)
			{
				yield return null;
			}
		}

		// Runs after the loops, once every tile has been created.
		overhangFactory.CreateOverhangsForTiles();
	}
}
