/*
 * Chooses a localisation key describing a client's logistics status, paired with a flag that marks
 * it as a warning. The checks run in a fixed order: missing client, request loop, zone and station
 * setup, and then states derived from the client's links. The first match wins, and
 * MustBeConnected decides whether the fallback "not connected" counts as a warning.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class LogisticsSystemStatusUtil : List<ILogisticsClient>
{
    [Inject, NotNull] private LogisticsSystem logisticsSystem;
    [Inject, NotNull, ItemNotNull] List<CarriageCC> carriages;
    [Inject, NotNull, ItemNotNull] List<LocomotiveCC> locomotives;
    [Inject, NotNull, ItemNotNull] List<ManualWorkshopCC> manualWorkshops;

    (bool connected, bool requesting, bool providing) CanProvideRequest([NotNull] ILogisticsClient c)
    {
        // connected means c has outgoing targets. providing means some link points into c.
        // requesting additionally needs c to request from the system.
        var connected = c.GetLogisticsTargets().Count > 0;
        var providing = logisticsSystem.GetLinks().Any(l => l != null && l.Item2 == c);
        var requesting = providing && c.RequestingFromLogisticsSystem();
        return (connected, requesting, providing);
    }

    public (bool, string) Warning([CanBeNull] ILogisticsClient c, bool MustBeConnected)
    {
        if (c.IsNull())
            return (false, "Logistics.Status.NotConnected");

        if (Loop(c))
            return (true, "Logistics.Status.Loop");

        if (c is StockpileZoneCC sz)
        {
            if (sz.Split) return (true, "Status.ZoneSplit");
            if (!sz.typeFilter.acceptedtypes.Any()) return (true, "Status.NothingAccepted");
            // A zone accepting more than five types counts as too many only when it is an output
            // stockpile of a manual workshop.
            if (sz.typeFilter.acceptedtypes.Count > 5 &&
                manualWorkshops.Any(m => m != default && m.outputStockpiles != null && m.outputStockpiles.Contains(sz)))
                return (true, "Status.TooManyGoods");
        }

        if (c is CarriageStationCC cs && carriages.None(carriage => carriage != default && carriage.GetSchedule().Contains(cs)))
            return (true, "Status.NoCarriage");

        if (c is TrainStationCC ts && locomotives.None(loco => loco != default && loco.train != null && loco.train.GetSchedule().Contains(ts)))
            return (true, "Status.NoTrain");

        var (connected, requesting, providing) = CanProvideRequest(c);

        // Supply needs outgoing links plus provided items, and request needs incoming links plus
        // some wanted type.
        var supply = connected && c.ProvidedItems().Any();
        var request = requesting && c.WantsToHaveAnything();

        // A client fed by a link that neither requests nor has outgoing targets is reported as set
        // up incorrectly.
        if ((providing && !requesting && !connected)) return (true, "Logistics.Status.CanRequestButNotSetup");
        if ((requesting && !connected && !c.WantsToHaveAnything()) ) return (true, "Logistics.Status.CanRequestButNotSetup");

        if (supply && request) return (false, "Logistics.Status.SupplyRequest");
        if (supply) return (false, "Logistics.Status.Supply");
        if (request) return (false, "Logistics.Status.Request");

        if (connected && requesting) return (false, "Logistics.Status.CanSupplyRequest");
        if (connected) return (false, "Logistics.Status.CanSupply");
        if (requesting) return (false, "Logistics.Status.CanRequest");

        // Reached only when c has no links in either direction.
        return (MustBeConnected, "Logistics.Status.NotConnected");
    }

    /// <summary>
    /// True when c requests and some target of c links back to c, also requests, and shares a
    /// requested type. For example, two clients that target each other and both request the same
    /// type form a loop.
    /// </summary>
    static bool Loop([NotNull] ILogisticsClient c)
    {
        if (!c.RequestingFromLogisticsSystem()) return false;
        
        foreach (var target in c.GetLogisticsTargets().Where(t => t.IsNotNull() && t.GetLogisticsTargets().Contains(c) && t.RequestingFromLogisticsSystem()))
        {
            if (target.RequestedTypes().Intersect(c.RequestedTypes()).Any())
            {
                return true;
            }
        }

        return false;
    }
}
