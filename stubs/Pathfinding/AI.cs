// Stand-in for the A* Pathfinding Project's movement scripts IAstarAI, AIBase, AIPath and AILerp (the package is not rebuilt here).
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public interface IAstarAI
    {
        bool isStopped { get; set; }
        bool canMove { get; set; }
        bool hasPath { get; }
        bool reachedEndOfPath { get; }
        float remainingDistance { get; }
        float maxSpeed { get; set; }
        Vector3 destination { get; set; }
    }

    /// <summary>Follows the last path its Seeker found: each Update moves the transform along the points at
    /// maxSpeed units per second and turns it towards the way it goes.</summary>
    public abstract class AIBase : VersionedMonoBehaviour, IAstarAI
    {
        public float radius = 0.5f;
        /// <summary>
        /// Gravity, radius and constrainInsideGraph are only stored in this stub, and no gravity or
        /// graph clamping is applied. The package's AIBase applies gravity (NaN meaning the physics
        /// gravity) and keeps the agent on the graph.
        /// </summary>
        public Vector3 gravity = new Vector3(float.NaN, float.NaN, float.NaN);
        public bool constrainInsideGraph;
        public float maxSpeed { get; set; } = 1;
        public bool isStopped { get; set; }
        public bool canMove { get; set; } = true;
        /// <summary>
        /// Setting destination starts no path search here, and only a Seeker.StartPath result moves
        /// the agent. The package's AIBase searches towards destination on its own.
        /// </summary>
        public Vector3 destination { get; set; } = Vector3.positiveInfinity;

        List<Vector3> points;
        int next;

        /// <summary>AIPath keeps the height the game gives it; AILerp follows the path's heights too.</summary>
        internal virtual bool FollowHeight => false;
        internal abstract float TurnSpeed { get; }

        public bool hasPath => points != null;
        public bool reachedEndOfPath => points != null && next >= points.Count;

        public float remainingDistance
        {
            get
            {
                if (points == null) return float.PositiveInfinity;
                float d = 0;
                var at = transform.position;
                for (int i = next; i < points.Count; i++) { d += Flat(points[i] - at).magnitude; at = points[i]; }
                return d;
            }
        }

        Vector3 Flat(Vector3 v) => FollowHeight ? v : new Vector3(v.x, 0, v.z);

        internal void OnPathComplete(Path p)
        {
            points = p.error ? null : new List<Vector3>(p.vectorPath);
            next = 1;
            if (points != null) destination = points[points.Count - 1];
        }

        private void Update()
        {
            if (points == null || isStopped || !canMove) return;
            var pos = transform.position;
            var start = pos;
            float step = maxSpeed * Time.deltaTime;
            while (step > 0 && next < points.Count)
            {
                var target = points[next];
                if (!FollowHeight) target.y = pos.y;
                float d = (target - pos).magnitude;
                if (d <= step) { pos = target; step -= d; next++; }
                else { pos += (target - pos) * (step / d); step = 0; }
            }
            transform.position = pos;
            var dir = new Vector3(pos.x - start.x, 0, pos.z - start.z);
            if (dir.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), TurnSpeed * Time.deltaTime);
        }
    }

    public class AIPath : AIBase
    {
        /// <summary>Degrees per second.</summary>
        public float rotationSpeed = 360;
        /// <summary>
        /// This flag is ignored in this stub. The package's AIPath slows down when it is not facing
        /// its target.
        /// </summary>
        public bool slowWhenNotFacingTarget = true;
        internal override float TurnSpeed => rotationSpeed;
    }

    public class AILerp : AIBase
    {
        public float rotationSpeed = 10;
        internal override bool FollowHeight => true;
        internal override float TurnSpeed => rotationSpeed * 90;
    }
}
