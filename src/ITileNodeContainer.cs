/*
 * Contract for objects that return a Tile.
 */
using UnityEngine;

public interface ITileNodeContainer
{
    Tile GetTile();
}
