// Stand-in for the A* Pathfinding Project's Seeker, Path and path modifiers (the package is not rebuilt here).
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    /// <summary>A finished path request: the walked nodes and the points to follow.</summary>
    public class Path
    {
        /// <summary>The points to follow, from the exact start point to the exact end point.</summary>
        public readonly List<Vector3> vectorPath = new List<Vector3>();
        internal readonly List<GraphNode> path = new List<GraphNode>();
        internal string errorLog = "";
        public bool error { get; private set; }
        public bool IsDone() => true;

        internal Path Fail(string message) { error = true; errorLog = message; return this; }
    }

    public abstract class PathModifier { }
    public abstract class MonoModifier : VersionedMonoBehaviour { }

    public class StartEndModifier : PathModifier
    {
        public enum Exactness { SnapToNode, Original, Interpolate, ClosestOnNode, NodeConnection }
        public Exactness exactStartPoint = Exactness.ClosestOnNode;
        public Exactness exactEndPoint = Exactness.ClosestOnNode;
    }

    /// <summary>Path smoothing is cosmetic here: the settings are kept and the path is followed as found.</summary>
    public class SimpleSmoothModifier : MonoModifier
    {
        public float maxSegmentLength = 2;
        public int iterations = 2;
        public float strength = 0.5f;
    }

    /// <summary>Finds paths on the active graph at once (the path is done when StartPath returns) and hands
    /// each to the movement component on the same object, then to the callback.</summary>
    public class Seeker : VersionedMonoBehaviour
    {
        public StartEndModifier startEndModifier = new StartEndModifier();

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            var graphs = AstarPath.active != null ? AstarPath.active.data.graphs : null;
            var p = graphs != null && graphs.Count > 0 ? graphs[0].FindPath(start, end) : new Path().Fail("No AstarPath graph");
            if (p.error && AstarPath.active != null && AstarPath.active.logPathResults != PathLog.None)
                Debug.LogWarning("Path failed: " + p.errorLog);
            foreach (var ai in GetComponents<AIBase>()) ai.OnPathComplete(p);
            callback?.Invoke(p);
            return p;
        }

        /// <summary>Requests finish inside StartPath, so none is ever pending.</summary>
        public void CancelCurrentPathRequest(bool pool = true) { }
        public void ReleaseClaimedPath() { }
    }
}
