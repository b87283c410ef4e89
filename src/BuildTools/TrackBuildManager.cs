/*
 * Finds a track route between tiles with the Dijkstra solver it extends. FindWay rebuilds the
 * graph on every call. Init takes the tiles from TilesAroundSquare with 30 around the start, drops
 * the except tiles and those where track cannot be built, creates one TileNode per tile and links
 * the pairs that Connect accepts. GetNodes hands those nodes to the base solver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

#nullable enable
namespace BuildTools
{
    [Bind(Bind.From.New, Bind.As.Single)]
    public class TrackBuildManager : DijkstraSolver<TileNode>, IPathFinder<TileNode>
    {
        [Inject] [NotNull] private TileEnumerator enumerator;
        [Inject] [NotNull] private UI.BuildingEvaluators.BuildabilityChecker buildabilityChecker;
        private List<Tile>? tiles;
        private Dictionary<Tile, TileNode>? nodes;

        private void Init([NotNull] Tile startTile, [NotNull] IEnumerable<Tile> except)
        {
            tiles = enumerator.TilesAroundSquare(startTile, 30)
                .Except(except).Where(buildabilityChecker.CanBuildTrack).ToList();
            nodes = tiles!.Where(t => t != null)
                .ToDictionary(t => t, t => new TileNode(t));
            foreach (var n in nodes.Values)
                n.connectedNodes.AddRange(nodes.Values
                    .Where(l => Connect(startTile, l, n)));
        }

        /// <summary>
        /// Links neighbours unless both tiles already have track and neither is the start tile, or
        /// both carry road. For example, a start tile with track next to another track tile is
        /// still linked, so a new line can branch off existing track.
        /// </summary>
        private static bool Connect([NotNull] Tile startTile, [CanBeNull] TileNode l, [NotNull] TileNode n)
        {
            if (l == null) return false;
            if (!n.Connected(l)) return false;
            if (!ReferenceEquals(l.tile, startTile)
                && !ReferenceEquals(n.tile, startTile)
                && n.tile.HasTrack
                && l.tile.HasTrack)
                return false;
            if (n.tile.road != null && l.tile.road != null)
                return false;
            return true;
        }

        public override List<TileNode> GetNodes() => nodes!.NN(nameof(nodes)).Values.ToList();

        public List<TileNode>? FindWay([NotNull] Tile start, [NotNull] Tile targetTile,
            IEnumerable<Tile> except)
        {
            if (start == null) throw new ArgumentNullException(nameof(start));
            if (targetTile == null) throw new ArgumentNullException(nameof(targetTile));
            Init(start, except);
            if (nodes == null) throw new NullReferenceException(nameof(nodes));
            // Road at either endpoint ends the search with null before the graph is looked at. A
            // missing endpoint node also gives null.
            if (start.road != null || targetTile.road != null) return null;
            if (!nodes.ContainsKey(start)) return null;
            if (!nodes.ContainsKey(targetTile)) return null;
            var fromNode = nodes[start].NN(nameof(start) + " node");
            var toNode = nodes[targetTile].NN("to node");
            return FindWay(fromNode, toNode);
        }
    }
}
