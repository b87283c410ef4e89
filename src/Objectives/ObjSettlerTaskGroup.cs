/*
 * Counts player-faction actors for which GetTaskPriority returns true for the objective's
 * TaskGroup; the camera target is the first player actor.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Settlers have a task group enabled
    /// </summary>
    public class ObjSettlerTaskGroup : AbstractCountingObjective
    {
        [Inject]
        [NotNull] private FactionUtil factionUtil;

        public override bool HasTarget()
        {
            return true;
        }

        public override GameObject Target()
        {
            return this.factionUtil.All(Faction.Player).FirstOrDefault().Real()?.gameObject;
        }

        public override int Current()
        {
            // An actor whose Real() is null yields null through ?., and ?? false turns that into
            // not counted.
            return this.factionUtil.All(Faction.Player).Count(ac =>
                ac.Real()?.workSystem.preference.GetTaskPriority(this.info.TaskGroup.NN("?")) ?? false);
        }
    }
}
