/*
 * Counts farm zones whose outputStockpiles is still non-empty after NotNull(), and points the
 * camera at the first farm zone in the list.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    public class ObjLinkFarmToStockpile : AbstractCountingObjective
    {
        [Inject]
        [NotNull] [ItemNotNull]
        private List<FarmZoneCC> farmZones;

        public override bool HasTarget()
        {
            return true;
        }

        public override GameObject Target()
        {
            return ((Component)farmZones.FirstOrDefault().Real())?.gameObject;
        }

        public override int Current()
        {
            // A zone with several outputs still counts once.
            return farmZones.Count(fc => fc != null && fc.outputStockpiles.NotNull().Any());
        }
    }
}
