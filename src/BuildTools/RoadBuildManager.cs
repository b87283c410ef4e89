/*
 * Finds a road route between two tiles with the Dijkstra solver it extends. Each FindWay call
 * rebuilds the graph first. Init takes the tiles from TilesAroundSquare with 30 around the start,
 * keeps those where a road can be built, makes one RoadNode per tile and links neighbours.
 * GetNodes then hands those nodes to the base solver, so it relies on Init having run.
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
    public class RoadBuildManager : DijkstraSolver<RoadNode>, IPathFinder<RoadNode>
    {
        [Inject] [NotNull] private TileEnumerator enumerator;
        [Inject] [NotNull] private UI.BuildingEvaluators.BuildabilityChecker buildabilityChecker;
        private List<Tile>? tiles;
        private Dictionary<Tile, RoadNode>? nodes;

        private void Init([NotNull] Tile startTile)
        {
            tiles = enumerator.TilesAroundSquare(startTile, 30)
                .Where(buildabilityChecker.CanBuildRoad).ToList();
            nodes = tiles!.Where(t => t != null)
                .ToDictionary(t => t, t => new RoadNode(t));
            // Two neighbouring nodes are linked only when at most one of their tiles has track. A
            // road can step onto a single track tile to cross it, but it cannot run between two
            // track tiles.
            foreach (var n in nodes.Values)
                n.connectedNodes
                    .AddRange(nodes.Values
                        .Where(l => l != null
                                    && n.Connected(l)
                                    && (!n.tile.HasTrack || !l!.tile.HasTrack)));
        }

        public override List<RoadNode> GetNodes() => nodes!.NN(nameof(nodes)).Values.ToList();

        public List<RoadNode>? FindWay([NotNull] Tile start, [NotNull] Tile targetTile,
            IEnumerable<Tile> except)
        {
            if (start == null) throw new ArgumentNullException(nameof(start));
            if (targetTile == null) throw new ArgumentNullException(nameof(targetTile));
            Init(start);
            if (nodes == null) throw new NullReferenceException(nameof(nodes));
            // Returns null rather than throwing when either endpoint was filtered out of the graph
            // or holds a TrackCC object, so callers must handle a missing route.
            if (!nodes.ContainsKey(start)) return null;
            if (!nodes.ContainsKey(targetTile)) return null;
            if (start.stuffOnTile.Any(s => s.GetComponent<TrackCC>() != null))
                return null;
            if (targetTile.stuffOnTile.Any(s => s.GetComponent<TrackCC>() != null))
                return null;
            var fromNode = nodes[start].NN(nameof(start) + " node");
            var toNode = nodes[targetTile].NN("to node");
            return FindWay(fromNode, toNode);
        }
    }
}
