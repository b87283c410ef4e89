/*
 * Carries out direct commands on a single actor: setting it idle, which seats it, or making it
 * walk to a tile. A null actor is ignored.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class ActorDirectController
{
    [Inject, NotNull] private TaskFactory taskFactory;

    public void SetIdle([CanBeNull] ActorCC actor, bool v)
    {
        if (actor != null)
        {
            actor.idle = v;

            var animationCc = actor.GetComponent<AnimationCC>();
            // Only the true case changes the animation or position; setting idle to false leaves
            // both as they are.
            if (actor.idle && animationCc != null)
            {
                animationCc.SetAnimation("Sit");
                if (actor.transform == null)
                {
                    throw new System.NullReferenceException("transform");
                }

                // Lowers the actor by 3/12 = 0.25 units.
                actor.transform.position -= Vector3.up * 3 / 12.0f; // 3 blocks sit lower.
            }
        }
    }

    public void SetDirectMove([CanBeNull] ActorCC actor, [NotNull] Tile tile)
    {
        if (actor != null)
        {
            // Aborting first leaves the goto as the only queued task.
            actor.workSystem.Abort();
            var t = taskFactory.Task()
                .Init(taskFactory.Goto().Init(tile, false, 300, 0.9f, false));
            actor.workSystem.QueueTask(t);
        }
    }
}
