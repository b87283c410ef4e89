/*
 * Finds the registered output-stockpile owners whose output stockpiles include a given good
 * container, skipping null owners in the injected list.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class GoodContainerUtil
{
    [Inject][NotNull] public List<IOutputStockpiles> outputStockpileOwners;
    
    [NotNull]
    public IEnumerable<IOutputStockpiles> DeliveringTo([NotNull] IGoodContainer gc)
    {
        return outputStockpileOwners.Where(oso => oso != null && oso.OutputStockpiles.Contains(gc));
    }
}
