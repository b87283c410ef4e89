/*
 * Fills a mapSize by mapSize test map entirely with Floor_Grass, making each tile visible before
 * passing it and its type to CreateTile.
 */
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class TileFactoryForTestMap : AbstractTileFactory
{
    [Inject] private TileManagerSetup tms;
    
    public void BuildTiles()
    {
        for (int x = 0; x < mapSize; x++)
        {
            for (int y = 0; y < mapSize; y++)
            {
                var type = objectTypeRepo.Get("Floor_Grass");
                var tile = new Tile(x, y, type, gameObjectManager, unlockChecker, signalBus, positionManager);

                tile.MakeVisible();
                CreateTile(tile, type);
            }
        }
    }
}
