/*
 * Counts the mining jobs whose tile has no zone assigned.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    public class ObjMiningJob : AbstractCountingObjective
    {
        [Inject]
        [NotNull] [ItemNotNull]
        private List<MiningJobCC> miningJobs;

        public override int Current()
        {
            return this.miningJobs.Count(mj =>
            {
                if (mj == null)
                {
                    return false;
                }

                // The Component-typed local is what the in argument passes. When TileManager.Get
                // returns null, the null-conditional yields null, so a job with no tile also
                // counts.
                Component component = mj;
                return TileManager.Get(in component)?.zone == null;
            });
        }
    }
}
