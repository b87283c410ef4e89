/*
 * Gives the generic four-way look processor base its collection to work on: the injected list of
 * overhead conveyors.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
[NotAffectedByConstructionJob]
public class FourWayLookProcessorOC : FourWayLookProcessor<OverheadConveyorCC>
{
    [Inject] [NotNull] [ItemNotNull] private List<OverheadConveyorCC> ocs;

    public override IEnumerable<OverheadConveyorCC> GetCollection() => ocs;
}
