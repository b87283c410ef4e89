/*
 * Measures progress as the total tile count across all farm zones, so zones of 4 and 6 tiles give
 * 10.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Build crops.
    /// </summary>
    public class ObjFarmZone : AbstractCountingObjective
    {
        [Inject]
        [NotNull] [ItemNotNull]
        private List<FarmZoneCC> farmZones;

        public override int Current()
        {
            return this.farmZones.Sum(f => f.tiles.Count);
        }
    }
}
