/*
 * Counts player colonists whose state score is above 1.1. On each call it also resets the
 * objective's target to three quarters of the colonist count.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Make your population happy.
    /// </summary>
    public class ObjHappy : AbstractCountingObjective
    {
        [Inject]
        [NotNull]
        private List<ActorCC> actors;

        private int target;

        public override int Current()
        {
            IEnumerable<ActorCC> colonists =
                this.actors.Where(a => a != null && a.faction == Faction.Player && a.type.Colonist);
            // Mathf.RoundToInt rounds halves to even: 8 colonists give 6, 10 give 8 (from 7.5) and
            // 6 give 4 (from 4.5).
            this.info.Target = Mathf.RoundToInt(colonists.Count() * .75f);
            return colonists.Count(c => c.stateCollection.Score > 1.1);
        }
    }
}
