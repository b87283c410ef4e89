/*
 * Counts farm zones planted with the objective's object type, and puts that type's localized
 * description before the generic description.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
    public class ObjFarmZoneCrop : AbstractCountingObjective
    {
        [Inject]
        [NotNull] [ItemNotNull]
        private List<FarmZoneCC> farmZones;

        public override int Current()
        {
            // Each zone counts once, however many tiles it has.
            return farmZones.Count(fz => fz != null && fz.planttype == objectTypeRepo.Get(info.ObjectType.NN("?")));
        }

        public override string DescGen()
        {
            return objectTypeRepo.Get(info.ObjectType.NN("?")).localizedDesc + "\n" + base.DescGen();
        }
    }
}
