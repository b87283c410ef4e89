// Stand-in for the A* Pathfinding Project's AstarPath component, AstarData and nearest-node query (the package is not rebuilt here).
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : VersionedMonoBehaviour
{
    public static AstarPath active;
    public AstarData data = new AstarData();
    public bool scanOnStartup = true;
    public GraphDebugMode debugMode;
    public PathLog logPathResults;

    /// <summary>
    /// Awake only registers the instance and never scans, whatever scanOnStartup says. The package
    /// scans its graphs on startup when it is set.
    /// </summary>
    private void Awake() { active = this; }
    private void OnDestroy() { if (ReferenceEquals(active, this)) active = null; }
    public void Init() { active = this; }

    public void Scan(NavGraph[] graphsToScan = null)
    {
        foreach (var g in graphsToScan ?? data.graphs.ToArray()) g.Scan();
    }

    public NNInfo GetNearest(Vector3 position) => GetNearest(position, NNConstraint.None);

    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        NNInfo best = default;
        float bestDist = float.PositiveInfinity;
        foreach (var g in data.graphs)
        {
            var nn = g.GetNearest(position, constraint);
            if (nn.node == null) continue;
            float d = (nn.position - position).sqrMagnitude;
            if (d < bestDist) { bestDist = d; best = nn; }
        }
        return best;
    }
}

namespace Pathfinding
{
    public enum GraphDebugMode { Areas, G, H, F, Penalty, Connections, Tags }
    public enum PathLog { None, Normal, Heavy, InGame, OnlyErrors }

    public class AstarData
    {
        internal readonly List<NavGraph> graphs = new List<NavGraph>();

        public NavGraph AddGraph(Type type)
        {
            var g = (NavGraph)Activator.CreateInstance(type);
            graphs.Add(g);
            return g;
        }
    }

    /// <summary>Which nodes a nearest-node query may return: Default takes walkable nodes only.</summary>
    public class NNConstraint
    {
        internal bool walkableOnly;
        /// <summary>
        /// Default here only requires walkable nodes. The package's Default also limits the search
        /// distance.
        /// </summary>
        public static NNConstraint Default => new NNConstraint { walkableOnly = true };
        public static NNConstraint None => new NNConstraint();
        internal bool Suitable(GraphNode n) => !walkableOnly || n.Walkable;
    }

    public struct NNInfo
    {
        internal GraphNode node;
        /// <summary>The query point clamped into the nearest node's cell, at the node's height.</summary>
        public Vector3 position;
    }
}
