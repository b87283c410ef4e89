// Stand-in for the A* Pathfinding Project's grid graph, nodes and A* search (the package is not rebuilt here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public abstract class VersionedMonoBehaviour : MonoBehaviour { }

    public abstract class NavGraph
    {
        internal abstract void Scan();
        internal abstract NNInfo GetNearest(Vector3 position, NNConstraint constraint);
        internal abstract Path FindPath(Vector3 start, Vector3 end);
    }

    public struct Int3 : IEquatable<Int3>
    {
        public int x, y, z;
        public Int3(int _x, int _y, int _z) { x = _x; y = _y; z = _z; }
        public bool Equals(Int3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is Int3 i && Equals(i);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x}, {y}, {z})";
        /// <summary>Int3 holds millimetres: 1000 units are one world unit.</summary>
        internal Vector3 ToVector3() => new Vector3(x * 0.001f, y * 0.001f, z * 0.001f);
    }

    public abstract class GraphNode
    {
        public Int3 position;
        public uint Penalty { get; set; }
        public bool Walkable { get; set; } = true;
    }

    public abstract class GridNodeBase : GraphNode
    {
        internal int x, z;
        /// <summary>Bit d set when the node links to its neighbour in direction d (0-3 straight, 4-7 diagonal).</summary>
        internal int links;
    }

    public class GridNode : GridNodeBase { }

    /// <summary>One square node per cell, 8 neighbours, corners may be cut; a link needs both ends walkable
    /// and a height step of at most maxClimb. A step costs 1000 (1414 diagonal) per node size plus the penalty
    /// of the node entered.</summary>
    public class GridGraph : NavGraph
    {
        static readonly int[] dx = { 0, 1, 0, -1, 1, 1, -1, -1 };
        static readonly int[] dz = { -1, 0, 1, 0, -1, 1, 1, -1 };

        public Vector3 center;
        public float maxClimb = 0.4f;
        internal int width, depth;
        internal float nodeSize = 1;
        internal GridNode[] nodes = new GridNode[0];

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width; this.depth = depth; this.nodeSize = nodeSize;
        }

        public GridNodeBase GetNode(int x, int z) =>
            x >= 0 && z >= 0 && x < width && z < depth && nodes.Length == width * depth ? nodes[z * width + x] : null;

        float WorldX(float x) => center.x + (x + 0.5f - width * 0.5f) * nodeSize;
        float WorldZ(float z) => center.z + (z + 0.5f - depth * 0.5f) * nodeSize;

        /// <summary>
        /// Every node gets the height center.y and stays walkable here, while the package's grid
        /// graph scan raycasts for ground height and tests for obstacle colliders; in this stub,
        /// walls and slopes exist only if code sets Walkable or position and then calls
        /// CalculateConnections again.
        /// </summary>
        internal override void Scan()
        {
            nodes = new GridNode[width * depth];
            for (int z = 0; z < depth; z++)
                for (int x = 0; x < width; x++)
                    nodes[z * width + x] = new GridNode
                    {
                        x = x, z = z,
                        position = new Int3((int)Math.Round(WorldX(x) * 1000), (int)Math.Round(center.y * 1000), (int)Math.Round(WorldZ(z) * 1000)),
                    };
            foreach (var n in nodes) CalculateConnections(n);
        }

        bool CanStep(GridNodeBase a, GridNodeBase b) =>
            b != null && b.Walkable && Math.Abs(a.position.y - b.position.y) <= maxClimb * 1000;

        public virtual void CalculateConnections(GridNodeBase node)
        {
            node.links = 0;
            if (!node.Walkable) return;
            for (int d = 0; d < 8; d++)
            {
                if (!CanStep(node, GetNode(node.x + dx[d], node.z + dz[d]))) continue;
                // A diagonal needs at least one of the two straight links beside it.
                if (d >= 4 && (node.links & (1 << (d - 4) | 1 << ((d - 3) & 3))) == 0) continue;
                node.links |= 1 << d;
            }
        }

        internal override NNInfo GetNearest(Vector3 p, NNConstraint constraint)
        {
            float fx = (p.x - center.x) / nodeSize + width * 0.5f - 0.5f, fz = (p.z - center.z) / nodeSize + depth * 0.5f - 0.5f;
            var best = (GridNode)GetNode((int)Math.Round(Math.Clamp(fx, 0, width - 1)), (int)Math.Round(Math.Clamp(fz, 0, depth - 1)));
            float bestDist = float.PositiveInfinity;
            if (best != null && !constraint.Suitable(best)) best = null;
            if (best == null) foreach (var n in nodes)
            {
                if (!constraint.Suitable(n)) continue;
                float d = (n.x - fx) * (n.x - fx) + (n.z - fz) * (n.z - fz);
                if (d < bestDist) { bestDist = d; best = n; }
            }
            if (best == null) return default;
            return new NNInfo
            {
                node = best,
                position = new Vector3(WorldX(Math.Clamp(fx, best.x - 0.5f, best.x + 0.5f)), best.position.y * 0.001f,
                    WorldZ(Math.Clamp(fz, best.z - 0.5f, best.z + 0.5f))),
            };
        }

        /// <summary>
        /// The search runs at once on the calling thread here; in the package a path goes through
        /// the pathfinding queue, often on worker threads, and reaches its caller later through a
        /// callback.
        /// </summary>
        internal override Path FindPath(Vector3 start, Vector3 end)
        {
            var path = new Path();
            var s = (GridNode)GetNearest(start, NNConstraint.Default).node;
            var e = (GridNode)GetNearest(end, NNConstraint.Default).node;
            if (s == null || e == null) return path.Fail("No walkable node near the start or end point");
            int n = nodes.Length, goal = e.z * width + e.x;
            var g = new long[n];
            var parent = new int[n];
            Array.Fill(g, long.MaxValue);
            var open = new PriorityQueue<int, long>();
            int first = s.z * width + s.x;
            g[first] = 0; parent[first] = -1;
            open.Enqueue(first, 0);
            while (open.TryDequeue(out int cur, out long f))
            {
                var cn = nodes[cur];
                if (f > g[cur] + Heuristic(cn, e)) continue; // stale queue entry
                if (cur == goal) break;
                for (int d = 0; d < 8; d++)
                {
                    if ((cn.links & (1 << d)) == 0) continue;
                    var nb = (GridNode)GetNode(cn.x + dx[d], cn.z + dz[d]);
                    if (nb == null || !nb.Walkable) continue;
                    int i = nb.z * width + nb.x;
                    long ng = g[cur] + (long)Math.Round((d < 4 ? 1000 : 1414) * nodeSize) + nb.Penalty;
                    if (ng >= g[i]) continue;
                    g[i] = ng; parent[i] = cur;
                    open.Enqueue(i, ng + Heuristic(nb, e));
                }
            }
            if (g[goal] == long.MaxValue) return path.Fail("No path to the target");
            var cells = new List<GridNode>();
            for (int i = goal; i != -1; i = parent[i]) cells.Add(nodes[i]);
            cells.Reverse();
            // The exact start and end points replace the first and last node (StartEndModifier.Exactness.Original).
            path.vectorPath.Add(start);
            for (int i = 1; i < cells.Count - 1; i++) path.vectorPath.Add(cells[i].position.ToVector3());
            path.vectorPath.Add(end);
            path.path.AddRange(cells);
            return path;
        }

        long Heuristic(GridNode a, GridNode b)
        {
            int ax = Math.Abs(a.x - b.x), az = Math.Abs(a.z - b.z);
            return (long)((1000 * Math.Max(ax, az) + 414 * Math.Min(ax, az)) * nodeSize);
        }
    }
}
