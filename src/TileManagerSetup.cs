/*
 * Injection sets TileManager's map size and allocates an empty square grid of that size.
 */
using System;
using JetBrains.Annotations;
using Zenject;

[Bind(scene: 11)]
public class TileManagerSetup
{
    [Inject]
    void Init([NotNull] MapSizeInfo mapSize)
    {
        TileManager.mapSize = mapSize ?? throw new ArgumentNullException(nameof(mapSize));
        TileManager.tiles = new Tile[mapSize, mapSize];
    }
}
