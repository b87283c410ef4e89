/*
 * Creates tiles from serialized diorama data. Each tile is shifted by minx/miny so the diorama
 * starts at 0,0; null entries and tiles whose shifted x or y reaches 8 are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class TileFactoryFromSerializedDiorama : AbstractTileFactory {
    [NotNull]
    public IEnumerator CreateTiles([NotNull] IEnumerable<SerializableDiorama.SDTile> tiles,
        int minx, int miny) {

        InitialiseTiles(tiles, minx, miny);
        yield return null;

    }




    private void InitialiseTiles([NotNull] IEnumerable<SerializableDiorama.SDTile> tiles, int minx, int miny) {

        foreach (SerializableDiorama.SDTile tile in tiles
            .Where(st => st != null)) {

            // A tile at (18,5) with minx 10 and miny 3 shifts to (8,2) and is skipped, while
            // (12,5) becomes (2,2).
            if (tile.x - minx >= 8 || tile.y - miny >= 8)
                continue;

            var type = objectTypeRepo.Get(tile.type);

            var terrain = new Tile(tile.x - minx, tile.y - miny, type, gameObjectManager, unlockChecker, signalBus, positionManager);

            CreateTile(terrain, type);
        }
    }








}
