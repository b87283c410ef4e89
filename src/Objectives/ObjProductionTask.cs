/*
 * Counts manual and automatic workshops, viewed as AbstractWorkshopCC, that have a job with the
 * objective's object type among its outputs. The description starts with that type's localized
 * description.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Create something using a place to do crafting.
    /// </summary>
    public class ObjProductionTask : AbstractCountingObjective
    {
        [Inject]
        [NotNull] [ItemNotNull]
        private List<ManualWorkshopCC> manualWorkshops;

        [Inject]
        [NotNull] [ItemNotNull]
        private List<AutomaticWorkshopCC> automaticWorkshops;

        public override int Current()
        {
            // A workshop counts once however many of its jobs match, so two manual and one
            // automatic workshop, each with a matching job, give 3.
            return this.manualWorkshops.Concat<AbstractWorkshopCC>(this.automaticWorkshops).Count(ws =>
                ws != null && ws.jobs.Any(j =>
                    j.outputs.Any(o => o == this.objectTypeRepo.Get(this.info.ObjectType.NN("?"))))
            );
        }

        public override string DescGen()
        {
            return objectTypeRepo.Get(info.ObjectType.NN("?")).localizedDesc + "\n" + base.DescGen();
        }
    }
}
