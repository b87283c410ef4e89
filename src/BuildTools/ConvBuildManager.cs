/*
 * Finds conveyor routes on a tile graph. Each FindWay call collects the tiles around the start
 * that pass CanBuildConv, makes a ConvNode per tile and links nodes on neighbouring tiles. The
 * DijkstraSolver base then searches from start to target. ConvPart holds one planned conveyor
 * piece: tile, object type name, rotation and height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

namespace BuildTools{
    public class ConvNode : IDijkstraNode<ConvNode>, ITileNodeContainer{
        [NotNull]
        public Tile tile;

        public Tile GetTile(){
            return tile;
        }

        [NotNull]
        public List<ConvNode> connectedNodes = new List<ConvNode>();

        public ConvNode([NotNull] Tile tile){
            this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
        }

        public IEnumerable<ConvNode> ConnectedNodes(){
            return connectedNodes;
        }

        /// <summary>
        /// Links distinct nodes whose tiles are within 1.1 by Dist2. Init tests every pair of nodes
        /// this way.
        /// </summary>
        public bool Connected([NotNull] ConvNode tn){
            return tn != this && tn.tile.Dist2(tile) <= (1.1f);
        }
    }

    [Bind(Bind.From.New, Bind.As.Single)]
    public class ConvBuildManager : DijkstraSolver<ConvNode>, IPathFinder<ConvNode>{
        [Inject, NotNull] private TileEnumerator enumerator;
        [Inject, NotNull] private BuildabilityChecker buildabilityChecker;
        private List<Tile> tiles;
        private Dictionary<Tile, ConvNode> nodes;

        /// <summary>
        /// Rebuilds tiles and nodes from scratch for every search, so the graph follows current
        /// buildability. Connecting every pair takes time quadratic in the tile count. ToDictionary
        /// throws if the same tile is yielded twice.
        /// </summary>
        private void Init([NotNull] Tile startTile){
            tiles = enumerator.TilesAroundSquare(startTile, 30f).Where(buildabilityChecker.CanBuildConv).ToList();
            if (tiles == null){
                throw new NullReferenceException(nameof(tiles));
            }
            nodes = tiles.Where(t => t != null).ToDictionary(t => t, t => new ConvNode(t));
            foreach (ConvNode tn in nodes.Values){
                tn.connectedNodes.AddRange(nodes.Values.Where(tn.Connected));
            }
        }

        public override List<ConvNode> GetNodes(){
            return nodes.NN(nameof(nodes)).Values.ToList();
        }

        public List<ConvNode> FindWay(Tile start, Tile targetTile, IEnumerable<Tile> except){
            if (start == null){
                throw new ArgumentNullException(nameof(start));
            }
            if (targetTile == null){
                throw new ArgumentNullException(nameof(targetTile));
            }
            Init(start);
            if (nodes == null){
                throw new NullReferenceException(nameof(nodes));
            }
            // A start or target that is not buildable, or lies outside the collected area, yields
            // null instead of a route.
            if (!nodes.ContainsKey(start)){
                return null;
            }
            if (!nodes.ContainsKey(targetTile)){
                return null;
            }
            ConvNode startNode = nodes[start].NN("start node");
            ConvNode toNode = nodes[targetTile].NN("to node");
            return FindWay(startNode, toNode, null, null);
        }
    }

    /// <summary>
    /// type is the object type name BuildNode creates; rot and high say how it is placed.
    /// </summary>
    public class ConvPart : AbstractBuildPart{
        [NotNull]
        public Tile tile;

        [NotNull]
        public readonly string type;

        public bool high;

        public int rot;

        public ConvPart([NotNull] Tile tile, [NotNull] string type, int rot, bool high){
            this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
            this.type = type ?? throw new ArgumentNullException(nameof(type));
            this.rot = rot;
            this.high = high;
        }

        public override Tile GetTile(){
            return tile;
        }

        public override bool GetHigh(){
            return high;
        }
    }
}
