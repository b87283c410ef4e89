/*
 * Reports progress as the number of stockpile zones in the injected list, with no filter on type
 * or content.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
    public class ObjCreateStockpile : AbstractCountingObjective
    {
        [Inject]
        [NotNull] [ItemNotNull]
        private List<StockpileZoneCC> stockpileZones;

        public override int Current()
        {
            return this.stockpileZones.Count;
        }
    }
}
