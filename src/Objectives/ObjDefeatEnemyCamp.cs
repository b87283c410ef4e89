/*
 * Done once the injected list of enemy claims is empty; the camera target is the first claim in
 * that list.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Destroy an enemy camp
    /// </summary>
    public class ObjDefeatEnemyCamp : AbstractObjective
    {
        [Inject]
        [NotNull] [ItemNotNull]
        private List<EnemyClaimCC> enemyClaims;

        public override bool HasTarget()
        {
            return true;
        }

        public override GameObject Target()
        {
            EnemyClaimCC claim = enemyClaims.FirstOrDefault();
            return ((Component)claim.Real())?.gameObject;
        }

        public override bool Done()
        {
            // Only the list length is checked here, so an entry that is destroyed but still listed
            // keeps the objective open.
            return this.enemyClaims.Count == 0;
        }
    }
}
