/*
 * Reveals the whole map by visiting every non-null tile in TileManager.tiles. Each tile is passed
 * to the fog-of-war controller when one is bound, then made visible.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class MapRevealer
{
    [InjectOptional, CanBeNull]
    private FogOfWarController fogOfWarController;
    
    public void RevealMap()
    {
        Tile?[,] allTiles = TileManager.tiles;
        int maxX = allTiles.GetUpperBound(0);
        int maxY = allTiles.GetUpperBound(1);
        
        // Bounds are read from the array itself, so nonzero lower bounds work; both upper bounds
        // are inclusive.
        for (int x = allTiles.GetLowerBound(0); x <= maxX; ++x)
        {
            for (int y = allTiles.GetLowerBound(1); y <= maxY; ++y)
            {
                Tile? tile = allTiles[x, y];
                if (tile != null)
                {
                    if (fogOfWarController != null)
                    {
                        fogOfWarController.TryReveal(tile);
                    }
                    tile.MakeVisible();
                }
            }
        }
    }
}
