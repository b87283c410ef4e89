/*
 * Counts manual workshops of the objective's object type that have at least one output stockpile;
 * the camera target is the first manual workshop.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Objectives
{
    public class ObjLinkStockpile : AbstractCountingObjective
    {
        [Inject]
        [NotNull] [ItemNotNull]
        private List<ManualWorkshopCC> manualWorkshops;

        public override bool HasTarget()
        {
            return true;
        }

        public override GameObject Target()
        {
            // The target ignores the object type, so it can be a workshop that does not count
            // toward progress.
            ManualWorkshopCC claim = this.manualWorkshops.FirstOrDefault();
            return ((Component)claim.Real())?.gameObject;
        }

        public override int Current()
        {
            return this.manualWorkshops.Count(wc =>
                wc != null && wc.objectType == this.objectTypeRepo.Get(this.info.ObjectType.NN("?")) &&
                wc.outputStockpiles.Any());
        }
    }
}
