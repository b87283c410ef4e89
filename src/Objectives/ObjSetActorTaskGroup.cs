/*
 * Done when GetTaskPriority returns true for TaskGroup on the actor named by ObjectID; that named
 * object is also the camera target.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    public class ObjSetActorTaskGroup : AbstractObjective
    {
        public override bool HasTarget()
        {
            return true;
        }

        public override GameObject Target()
        {
            return this.exactSpawner.GetNamedObject(this.info.ObjectID);
        }

        public override bool Done()
        {
            GameObject actor = Target();
            // A missing object, or one without an ActorCC, keeps the objective open instead of
            // failing.
            if (actor == null)
            {
                return false;
            }

            ActorCC ac = actor.GetComponent<ActorCC>();
            return ac != null && ac.workSystem.preference
                .GetTaskPriority(this.info.TaskGroup.NN("?"));
        }
    }
}
