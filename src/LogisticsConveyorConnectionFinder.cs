/*
 * Finds the depot storages that a tile feeds through inserters and conveyor belts, and caches the
 * result per tile and per start belt in static dictionaries. ConnectedLogisticsClients starts from
 * the output belts of the inserters that take from the tile, or from the tile's own belt. It
 * expands these through FindConnectedBelts and collects the depot storages fed by inserters that
 * take from any belt it reaches. It also adds every depot storage that covers the tile itself. All
 * instances share both caches, and their entries stay until InvalidateBuffer clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false, scene = 11)]
public class LogisticsConveyorConnectionFinder
{
    [NotNull]
    static readonly Dictionary<Tile, List<ILogisticsClient>> bufferClients =
        new Dictionary<Tile, List<ILogisticsClient>>();

    [NotNull]
    static readonly Dictionary<ConveyorBeltCC, List<ConveyorBeltCC>> bufferBelts =
        new Dictionary<ConveyorBeltCC, List<ConveyorBeltCC>>();

    [Inject] [NotNull] private List<InserterCC> inserters;

    [Inject] [NotNull] private List<ILogisticsClient> ilogisticsClienst;

    public static void InvalidateBuffer()
    {
        bufferClients.Clear();
        bufferBelts.Clear();
    }

    [NotNull]
    public List<ILogisticsClient> ConnectedLogisticsClients([CanBeNull] Tile tile)
    {
        // A null tile gets a fresh empty list, which is not cached.
        if (tile == null) return new List<ILogisticsClient>();
        if (!bufferClients.ContainsKey(tile))
        {
            var list = new List<ILogisticsClient>();
            var startBelts = inserters.Where(i => i != null && i.InputTile == tile)
                .Select(i => i.OutputTile.belt).ToList();
            // When no inserter takes from this tile, the search starts from the tile's own belt
            // instead.
            if (startBelts.Count == 0) startBelts.Add(tile.belt);
            // If several inserters take from this tile, the output belts of all of them are searched.
            var zBelts = startBelts.Where(b => b != null).ToList();
            if (zBelts.Any())
            {
                var connectedBelts = zBelts.SelectMany(b => FindConnectedBelts(b)).Distinct().ToList();
                // Each inserter whose input tile lies under a reached belt adds the depot storage
                // on its output tile; NotNull drops output tiles that have none.
                var depotStorageCCs = inserters
                    .Where(i => i != null && connectedBelts.Any(b => b.GetTile() == i.InputTile))
                    .Select(i => i.OutputTile.depotStorage).NotNull();
                list.AddRange(depotStorageCCs);
            }

            foreach (var logisticsClient in ilogisticsClienst)
                if (logisticsClient is DepotStorageCC depotStorageCC &&
                    depotStorageCC.GetTiles().Contains(tile))
                    list.Add(depotStorageCC);

            // The list is cached even when empty, so later calls get the same instance until
            // InvalidateBuffer.
            bufferClients.Add(tile, list);
        }

        return bufferClients[tile].NN("?");
    }

    [NotNull]
    public List<ConveyorBeltCC> FindConnectedBelts([NotNull] ConveyorBeltCC belt)
    {
        if (!bufferBelts.ContainsKey(belt))
        {
            var result = new List<ConveyorBeltCC>();
            // The start belt is always part of its own result.
            result.Add(belt);
            var current = new List<ConveyorBeltCC> {belt};
            var c = 0;
            // Breadth-first walk along each belt's outs, capped at 150 rounds. Except(result)
            // keeps loops from revisiting belts and also merges belts reached from several
            // predecessors.
            while (c++ < 150)
            {
                current = current.SelectMany(b => b.outs.Select(o => o.nextBelt)).Except(result)
                    .ToList();
                if (current.Any() == false) break;
                result.AddRange(current);
            }

            bufferBelts.Add(belt, result);
        }

        return bufferBelts[belt].NN("?");
    }
}
