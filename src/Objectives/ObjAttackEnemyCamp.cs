/*
 * Objective completed once any combat robot is working on a task that contains an Attack action.
 * The first combat robot is the object to point at.
 */
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives {
    public class ObjAttackEnemyCamp : AbstractObjective {
        [Inject] [NotNull] [ItemNotNull] private List<CombatRobotCC> combatRobots;
        
        public override bool HasTarget()
        {
            return true;
        }

        public override GameObject Target()
        {
            CombatRobotCC combatRobot = combatRobots.FirstOrDefault();
            return combatRobot != null ? combatRobot.gameObject : null;
        }

        public override bool Done()
        {
            return combatRobots.Any(r =>
            {
                // Destroyed robots and robots without an ActorCC count as not attacking.
                if (r != null && r.GetComponent<ActorCC>() != null)
                {
                    Task task = r.GetComponentNotNull<ActorCC>().workSystem.task;
                    // An idle robot has no task and cannot satisfy the objective.
                    if (task == null)
                    {
                        return false;
                    }

                    return task.actions.Any(a => a is Attack);
                }

                return false;
            });
        }
    }
}
