/*
 * Works toward one cart per overhead conveyor network. Each OverheadConveyorBuilt signal schedules
 * Check through NextFrameManager5. While GenericRepeatManager is active, Check destroys carts that
 * stand on no conveyor. It then trims each network down to one cart and spawns a cart on the first
 * node of any network left without one. Initialize subscribes to the signal and Dispose removes
 * the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 9, false)]
public class OverheadConveyorCartSpawner : IInitializable, IDisposable
{
    [Inject] [NotNull] private OverheadConveyorNetworkManager networkManager;
    [Inject] [NotNull] [ItemNotNull] private List<OverheadConveyorCartCC> carts;
    [Inject] [NotNull] private ObjectDestroyer objectDestroyer;
    [Inject] [NotNull] private ObjectFactory objectFactory;
    [Inject] [NotNull] private ObjectTypeRepo typeRepo;
    [Inject] [NotNull] private NextFrameManager5 nextFrameManager5;
    [Inject] [NotNull] private SignalBus signalBus;

    private void CheckSoon()
    {
        if (this != null) nextFrameManager5.Register(Check);
    }

    public void Check()
    {
        if (this != null && GenericRepeatManager.active)
        {
            ClearInvalidlyPlacedCarts();
            CheckCartsForNetworks();
        }
    }

    private void ClearInvalidlyPlacedCarts()
    {
        var cartsToDestroy = carts.Where(c => c.Conveyor == null).ToList();
        if (cartsToDestroy.Any()) objectDestroyer.Destroy(cartsToDestroy);
    }

    private void CheckCartsForNetworks()
    {
        foreach (var network in networkManager.GetNetworks())
        {
            // The loop ends only as destroyed carts drop out of the injected carts list, since
            // each pass destroys the first cart found on this network.
            while (CartCount(network) > 1)
            {
                var toDestroy = carts.First(c => network.Contains(c.Conveyor)).NN("Cart");
                if (toDestroy == null) throw new NullReferenceException("toDestroy");
                objectDestroyer.Destroy(toDestroy.hook, true);
                objectDestroyer.Destroy(toDestroy.gameObject, true);
            }

            if (CartCount(network) == 0) CreateNewCart(network);
        }
    }

    private int CartCount([NotNull] List<GraphNode<OverheadConveyorCC>> network) =>
        carts.Count(c => network.Contains(c.Conveyor));

    private void CreateNewCart([NotNull] IEnumerable<GraphNode<OverheadConveyorCC>> network)
    {
        if (this == null) throw new NullReferenceException("this");
        // The new cart spawns on the network's first node, using that node's CartPrefab type.
        var node = (OverheadConveyorCC) network.ElementAt(0);
        if (node == null) throw new NullReferenceException("node");
        var type = typeRepo.Get(node.type.CartPrefab);
        Debug.Log("Spawn new cart");

        objectFactory.Create(type, node.gameObject);
    }

    public void Initialize()
    {
        signalBus.Subscribe<Signal.OverheadConveyorBuilt>(CheckSoon);
    }

    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.OverheadConveyorBuilt>(CheckSoon);
    }
}
