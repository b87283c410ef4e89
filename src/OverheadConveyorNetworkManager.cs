/*
 * Splits the injected overhead conveyors into networks through the generic graph base; the cart
 * spawner and cart jobs use these networks and paths.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class OverheadConveyorNetworkManager : GraphNetworkManager<OverheadConveyorCC>
{
    [Inject] [NotNull] [ItemNotNull] private List<OverheadConveyorCC> nodes;

    [NotNull]
    public List<List<GraphNode<OverheadConveyorCC>>> GetNetworks() => GetNetworks(nodes);
}
