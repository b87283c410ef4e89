/*
 * Road graph node for Dijkstra searches: it wraps one tile and lists linked nodes, which Connected
 * picks as distinct nodes whose tiles are within 1.1 by Dist2.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

namespace BuildTools{
    public class RoadNode : IDijkstraNode<RoadNode>, ITileNodeContainer{
        [NotNull]
        public Tile tile;

        public Tile GetTile(){
            return tile;
        }

        [NotNull]
        public List<RoadNode> connectedNodes = new List<RoadNode>();

        public RoadNode([NotNull] Tile tile){
            this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
        }
        
        public IEnumerable<RoadNode> ConnectedNodes(){
            return connectedNodes;
        }

        public bool Connected([NotNull] RoadNode tn){
            return tn != this && tn.tile.Dist2(tile) <= (1.1f);
        }
    }
}
