/*
 * Tracks enemy camps in the injected list. Progress counts the live entries, the camera target is
 * the first live one, and the objective is done once none remain, whatever the counting target
 * says.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    public class ObjDefeatEnemies : AbstractCountingObjective
    {
        [Inject]
        [NotNull] [ItemNotNull]
        private System.Collections.Generic.List<EnemyClaimCC> enemycamps;

        public override bool HasTarget()
        {
            return true;
        }

        public override GameObject Target()
        {
            return ((Component) enemycamps.FirstOrDefault(e => e != null))?.gameObject;
        }

        public override int Current()
        {
            // Entries are Components, so Unity's null comparison also drops destroyed camps from
            // the count.
            return enemycamps.Count(e => e != null);
        }

        public override bool Done()
        {
            return !enemycamps.Any(e => e != null);
        }
    }
}
