/*
 * Moves an actor along an A* path to a target point and ends when it arrives, runs out of time,
 * stalls or hits a path error. The Init overloads and SetTargetObject set up the target.
 * TaskExecute runs as a coroutine: it prepares the navigation agent, asks navigationUtil for a
 * path, then polls four times a second. Each poll checks the timeout, path errors, a moving target
 * object, height, speed and arrival. Arrive stops the agent and fixes the height, and it can also
 * warp the actor onto the target. The shared cancelled flag tells the caller whether the run
 * failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Base;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using IEnumerator = System.Collections.IEnumerator;

namespace Actions
{
    [Serializable]
    public class Goto : AbstractAction
    {
        /// <summary>
        /// Filled either by Zenject or by InjectFrom, which copies the same two services from the
        /// fast path.
        /// </summary>
        [Inject] [NotNull] private NavigationUtil navigationUtil;
        [Inject] [NotNull] private ObjectPositionManager objectPositionManager;
        public GameObject targetObject;
        /// <summary>
        /// Radius used by HasArrived, and also the offset used when following targetObject.
        /// </summary>
        public float AllowedTargetDistance = 0.9f;
        public Vector3 target;

        /// <summary>
        /// Euler angles applied only in Arrive when warpOnArrival is set; null leaves the rotation
        /// untouched.
        /// </summary>
        public Vector3? targetRotation;
        public bool warpOnArrival;
        public bool carry;
        /// <summary>
        /// When true, being within AllowedTargetDistance is enough to finish, even if the agent has
        /// not reached the end of its path.
        /// </summary>
        public bool FinishWhenInRange;

        /// <summary>
        /// Zero means the actor has not yet been seen in range. Otherwise it holds the Time.time of
        /// the first poll that found it in range.
        /// </summary>
        private float TimeArrived;
        /// <summary>
        /// Budget in seconds; TaskExecute cancels once Time.time passes the start time plus this
        /// value.
        /// </summary>
        public int maxTime;

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            navigationUtil = injectionFastPath.navigationUtil;
            objectPositionManager = injectionFastPath.objectPositionManager;
        }

        /// <summary>
        /// Extra speed multiplier for subclasses, multiplied with the carry-weight factor.
        /// </summary>
        protected virtual float SpeedFactor()
        {
            return 1;
        }

        public override string ToString()
        {
            return string.Format("Goto ({0}@rot{1})", target, targetRotation);
        }

        public override string Animation => carry ? "Carry" : "Walk";

        public override Vector3 GizmoPosition => target;

        /// <summary>
        /// Tile x maps to world x and tile y to world z, at height zero; note the argument order
        /// changes when forwarding.
        /// </summary>
        [NotNull]
        public Goto Init([NotNull] Tile _tile, bool _warponarrival = false, int _MaxTime = 300,
            float _AllowedTargetDistance = 0.9f, bool _carry = false)
        {
            if (_tile == null) throw new ArgumentNullException(nameof(_tile));

            return Init(new Vector3(_tile.x, 0, _tile.y), null, _warponarrival, _AllowedTargetDistance, _carry,
                _MaxTime);
        }

        [NotNull]
        public Goto Init([NotNull] GameObject _to, bool _warponarrival = false, float _AllowedTargetDistance = 0.9f,
            bool _carry = false, int _maxTime = 300)
        {
            if (_to == null) throw new ArgumentNullException(nameof(_to));

            // Falls back to the world origin if the object has no transform.
            var to = _to.transform != null ? _to.transform.position : default(Vector3);
            return Init(to, null, _warponarrival, _AllowedTargetDistance, _carry, _maxTime);
        }

        [NotNull]
        public Goto Init(Vector3 _target, Vector3? _rotation = null, bool _warponarrival = false,
            float _AllowedTargetDistance = 0.9f, bool _carry = false, int _maxTime = 300)
        {
            targetRotation = _rotation;

            target = _target.NearestValidPosition();
            warpOnArrival = _warponarrival;
            AllowedTargetDistance = _AllowedTargetDistance;
            carry = _carry;
            maxTime = _maxTime;
            return this;
        }

        /// <summary>
        /// Slows the actor by the weight of what it carries: Weight 3 gives 1 / (1 + 3) = 0.25.
        /// Nothing carried, or no item info, gives 1.
        /// </summary>
        private static float GetSpeedFactor([CanBeNull] GameObject carrying)
        {
            return carrying != null && carrying.HasMeta() && carrying.GetObjectType().itemInfo != null
                ? 1f / (1f + (carrying.GetObjectType().itemInfo?.Weight ?? 0))
                : 1;
        }

        /// <summary>
        /// Keeps only the yaw, which zeroes any pitch or roll the path agent may have left on the
        /// actor.
        /// </summary>
        private void Rectify([CanBeNull] ActorCC actor)
        {
            if (actor != null && actor.transform != null)
            {
                actor.transform.rotation = Quaternion.Euler(0f, actor.transform.rotation.eulerAngles.y, 0f);
            }
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            // These are reset at the start so values from an earlier run of this instance do not
            // carry over.
            cancelled = false;
            TimeArrived = 0;
            if (actor == null || actor.gameObject == null || actor.transform == null)
            {
                cancelled = true;
                Rectify(actor);
                yield break;
            }

            actor.gameObject.GetComponent<AnimationCC>()?.SetAnimation(Animation);
            // The second argument is true only for player-faction actors.
            navigationUtil.SetupNavigationAgentStuff(actor, actor.faction == Faction.Player);
            if (actor == null || actor.transform == null) yield break;

            var seeker = actor.GetComponentNotNull<Seeker>();
            if (actor == null || actor.transform == null) yield break;

            // Prefers AIPath and falls back to AILerp; both are driven through IAstarAI.
            var lerp = (IAstarAI)actor.gameObject.GetComponent<AIPath>() ??
                       actor.gameObject.GetComponent<AILerp>();
            if (lerp == null) throw new NullReferenceException(nameof(lerp));
            // Snaps the target onto the graph before the first path request.
            SetTarget(target);


            var path = navigationUtil.Path(actor, seeker, lerp, target);
            var lastPosition = Vector3.zero;
            var stallCounter = 0;
            var TimeToCancel = Time.time + maxTime;

            while (true)
            {
                // Waits a quarter second between polls, checking the time each frame.
                float WhenContinue = Time.time + 0.25f;
                while (Time.time < WhenContinue)
                {
                    yield return null;
                }

                Rectify(actor);
                if (Time.time > TimeToCancel)
                {
                    cancelled = true;
                    yield break;
                }

                if (actor == null || actor.gameObject == null || actor.transform == null || path == null)
                {
                    cancelled = true;
                    yield break;
                }

                // done because interrupted
                if (path.error || !lerp.canMove || !lerp.hasPath)
                {
                    Debug.LogWarning($"Cancel goto because error: {target} {path.error}");
                    cancelled = true;
                    if (!warpOnArrival) Arrive(actor);
                    yield break;
                }

                // Follows a moving object. The new target sits on the line from the actor to the
                // object, short of the object by two thirds of AllowedTargetDistance (0.6 for
                // 0.9), which is inside the arrival radius. The path is requested again on every
                // poll.
                if (targetObject != null && targetObject.transform != null)
                {
                    var towardsTargetObj = targetObject.transform.position - actor.transform.position;
                    var newTarget = targetObject.transform.position -
                                    towardsTargetObj.normalized * AllowedTargetDistance * 2f / 3f;
                    SetTarget(newTarget);
                    path = navigationUtil.Path(actor, seeker,
                        lerp, target);
                }

                if (actor == null || actor.transform == null) yield break;
                // Partial height correction: at most 0.25 per poll while walking.
                UpdateHeight(actor, false);
                if (actor == null || actor.transform == null) yield break;
                lerp.maxSpeed = navigationUtil.GetSpeed(actor, GetSpeedFactor(actor.GetComponent<CarryCC>()
                    ?.carrying) * SpeedFactor());
                if (actor == null || actor.transform == null) yield break;
                // Counts polls that moved less than 0.001. The counter is never reset, so the
                // sixth stalled poll in a run cancels it.
                if (Vector3.Distance(actor.SafePosition(), lastPosition) < 0.001f && ++stallCounter > 5)
                {
                    cancelled = true;
                    yield break;
                }

                if (actor == null || actor.transform == null) yield break;
                lastPosition = actor.SafePosition(); // To compare in next time
                // Two phases: the first in-range poll records the time. A poll at least one second
                // later then completes the run without checking the range again.
                if (Math.Abs(TimeArrived) < 0.01f)
                {
                    if (HasArrived(actor)) TimeArrived = Time.time;
                }
                else if (Time.time > TimeArrived + 1f)
                {
                    Arrive(actor);
                    if (actor == null || actor.transform == null) yield break;
                    // Optional pause after movement, taken from the actor's type.
                    if (actor.type.WaitAfterMovement > 0)
                    {
                        float WhenContinue2 = Time.time + actor.type.WaitAfterMovement;
                        while (Time.time < WhenContinue2)
                        {
                            yield return null;
                        }
                    }

                    cancelled = false;
                    yield break;
                }

                // Early finish when in range. With five stalled polls, stallCounter > 4 holds one
                // poll before the stall check at the sixth would cancel, so a stuck actor that is
                // in range still succeeds.
                if ((FinishWhenInRange || lerp.reachedEndOfPath || (stallCounter > 4)) &&
                    actor != null && HasArrived(actor))
                {
                    Arrive(actor);
                    if (actor.type.WaitAfterMovement > 0)
                    {
                        float WhenContinue3 = Time.time + actor.type.WaitAfterMovement;
                        while (Time.time < WhenContinue3)
                        {
                            yield return null;
                        }
                    }

                    cancelled = false;
                    yield break;
                }
            }
        }

        /// <summary>
        /// Moves the actor's y toward the object height at its tile. The change is clamped to ±0.25
        /// while moving and ±5 on arrival: at y 1.0 with height 2.0, a partial step gives 1.25.
        /// </summary>
        private void UpdateHeight([NotNull] ActorCC actor, bool full)
        {
            var actorTransformPosition = actor.SafePosition();

            var objectHeight = objectPositionManager.GetHeightForObject(actor.GetTile());

            if (actor != null && actor.transform != null)
            {
                var diff =
                    Mathf.Clamp(objectHeight - actorTransformPosition.y, full ? -5f : -0.25f, full ? 5f : 0.25f);
                actor.transform.position = new Vector3(actorTransformPosition.x, actorTransformPosition.y + diff,
                    actorTransformPosition.z);
            }
        }

        /// <summary>
        /// Flattens to y 0, snaps x and z to the nearest graph node found with the default
        /// constraint, then restores the caller's height.
        /// </summary>
        private void SetTarget(Vector3 newTarget)
        {
            float y = newTarget.y;
            target = new Vector3(newTarget.x, 0, newTarget.z);
            target = AstarPath.active.NN("Astar").GetNearest(target, NNConstraint.Default).position;


            target = new Vector3(target.x, y, target.z);
        }

        /// <summary>
        /// Uses the full 3D distance, so a height difference counts toward the radius.
        /// </summary>
        public bool HasArrived([NotNull] ActorCC actor)
        {
            return Vector3.Distance(target, actor.SafePosition()) < AllowedTargetDistance;
        }

        /// <summary>
        /// Stops the agent, sets the idle animation, straightens the actor and applies the full
        /// height correction. With warpOnArrival it also disables the agent component, places the
        /// actor exactly on target and applies targetRotation.
        /// </summary>
        private void Arrive([NotNull] ActorCC actor)
        {
            if (actor == null) throw new NullReferenceException(nameof(actor));
            actor.gameObject.GetComponent<AnimationCC>()?.SetAnimation("Idle");
            var aiPath = actor.gameObject.GetComponent<IAstarAI>();
            if (aiPath != null)
            {
                aiPath.isStopped = true;
            }

            Rectify(actor);
            UpdateHeight(actor, true);

            if (!warpOnArrival) return;
            ((MonoBehaviour)aiPath).enabled = false;
            var t = actor.transform;
            if (t == null) throw new ArgumentNullException(nameof(t));

            t.position = target;
            if (targetRotation.HasValue)
                t.localRotation = Quaternion.Euler(targetRotation.Value.x, targetRotation.Value.y,
                    targetRotation.Value.z);
        }

        /// <summary>
        /// Sets an object to follow. FinishWhenInRange defaults to true, so following ends once the
        /// actor is in range.
        /// </summary>
        [NotNull]
        public Goto SetTargetObject([CanBeNull] GameObject animal, bool _FinishWhenInRange = true)
        {
            targetObject = animal;
            FinishWhenInRange = _FinishWhenInRange;
            return this;
        }
    }
}
