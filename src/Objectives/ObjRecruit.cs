/*
 * Done when the injected list of recruiting components is empty; the camera target is the first
 * one still listed.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Recruit colonists.
    /// </summary>
    public class ObjRecruit : AbstractObjective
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
            // Any() counts list entries rather than live objects.
            return !this.recruitingCCs.Any();
        }
    }
}
