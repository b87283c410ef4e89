/*
 * Graph node that wraps one tile for the Dijkstra solver. Builders fill connectedNodes, and
 * Connected treats two distinct nodes as neighbours when Dist2 between their tiles is at most 1.1.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine.Assertions;

#nullable enable
namespace BuildTools
{
    public class TileNode : IDijkstraNode<TileNode>, ITileNodeContainer
    {
        [NotNull] public Tile tile;

        public Tile GetTile() => tile;

        [NotNull]
        public List<TileNode> connectedNodes = new List<TileNode>();

        public TileNode([NotNull] Tile tile)
        {
            this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
        }

        public IEnumerable<TileNode> ConnectedNodes() => connectedNodes;

        public bool Connected([NotNull] TileNode tn)
        {
            return !ReferenceEquals(tn, this) && TileExt.Dist2(tn.tile, tile) <= 1.1f;
        }
    }
}
