/*
 * Base class for serializable actions run by an actor. Subclasses override the animation name, the
 * duration, the TaskExecute coroutine and RequestResources, which lists the objects the action
 * holds. Reserve and Finish both rebuild that list through _Resources, reserving each entry on
 * Reserve and freeing each on Finish, so RequestResources should return the same objects both
 * times. The public cancelled and finished flags are shared state that Reset clears before an
 * action is reused.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

#nullable enable
namespace Actions
{
    [System.Serializable]
    public abstract class AbstractAction
    {
        public bool cancelled;
        public bool finished;

        [NotNull]
        public virtual string Animation => "Idle";

        public virtual float Duration => 1f;

        public virtual void InjectFrom([NotNull] InjectionFastPath injectionFastPath)
        {
        }

        [CanBeNull]
        public virtual GameObject? GizmoObject => null;

        public virtual Vector3 GizmoPosition
        {
            get
            {
                var gameObject = GizmoObject;
                // Falls back to Vector3.zero when there is no gizmo object or its transform is
                // missing, so callers always get a position.
                return gameObject == null || gameObject.transform == null
                    ? Vector3.zero
                    : gameObject.transform.position;
            }
        }

        public virtual void Cancel()
        {
        }

        public virtual void RequestResources([NotNull] List<object> list)
        {
        }

        public virtual void Despawn()
        {
        }

        [NotNull]
        public virtual IEnumerator TaskExecute([NotNull] ActorCC actor, float successChance, float critChance)
        {
            yield return null;
        }

        /// <summary>
        /// Clearing finished matters: without it, a reused action's Finish would return at once and
        /// free nothing.
        /// </summary>
        public void Reset()
        {
            cancelled = false;
            finished = false;
        }

        /// <summary>
        /// Builds a fresh list on each call by asking RequestResources. Null entries are logged
        /// once with the concrete action type and then filtered out, so Reserve and Finish only get
        /// non-null objects.
        /// </summary>
        [NotNull]
        private IEnumerable<object> _Resources()
        {
            var list = new List<object>();
            RequestResources(list);
            if (list.Any(e => e == null))
            {
                Debug.LogException(new System.Exception("Null element added by RequestResources: " + GetType()));
                list = list.Where(e => e != null).ToList();
            }

            return list!;
        }

        public virtual void Reserve()
        {
            foreach (object o in _Resources().NotNull())
            {
                this.Reserve(o);
            }
        }

        public virtual void Finish()
        {
            // The guard makes Finish run only once: a second call neither frees resources nor
            // despawns again.
            if (finished) return;
            finished = true;
            foreach (object o in _Resources().NotNull())
            {
                this.Free(o);
            }

            Despawn();
        }

        public virtual void OnDelayedDeserialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }
    }
}
