/*
 * Done once every recruiting component in the injected list reports its requirements met; the
 * camera target is the first one listed.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Meet the demands of colonists to be recruited.
    /// </summary>
    public class ObjRecruitDemands : AbstractObjective
    {
        [Inject]
        [NotNull] [ItemNotNull]
        private List<RecruitingCC> recruitingCCs;

        public override bool HasTarget()
        {
            return true;
        }

        public override GameObject Target()
        {
            return ((Component) recruitingCCs.FirstOrDefault().Real())?.gameObject;
        }

        public override bool Done()
        {
            // All() is true on an empty list, so with no recruits the objective is already done.
            return this.recruitingCCs.All(r => r.RequirementsMet());
        }
    }
}
