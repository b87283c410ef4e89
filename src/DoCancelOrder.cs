/*
 * Implements a tool that cancels queued mining and deconstruction orders in the selected area.
 * Each MiningJobCC and DeconstructCC component from the injected lists whose tile is among the
 * selected tiles is destroyed. The tiles are copied to a list once, so both passes search the same
 * set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

public class DoCancelOrder : AbstractDo
{
    [Inject]
    private List<MiningJobCC> miningJobs;

    [Inject]
    private List<DeconstructCC> deconstructJobs;

    public override string IconName()
    {
        return "Close";
    }

    public override string ButtonID()
    {
        return "CancelOrder";
    }

    public override void OnSelect(GameObject go, IEnumerable<Tile> tiles)
    {
        signalBus.Fire(new Signal.SoundEvent("PlaceZone"));
        var tilesList = tiles.ToList();
        CancelMiningJobs(tilesList);
        CancelDeconstructJobs(tilesList);
    }

    private void CancelMiningJobs(IEnumerable<Tile> tiles)
    {
        // Matches are copied to a list before any Destroy call, so the loop does not walk the
        // injected list directly.
        var miningJobToCancel = miningJobs
                                .Where(mj => tiles.Contains(TileManager.Get(mj)))
                                .ToList();
        foreach (var deconstructJob in miningJobToCancel)
        {
            // Destroys the job component, not the GameObject it sits on.
            Object.Destroy(deconstructJob);
        }
    }
    
    private void CancelDeconstructJobs(IEnumerable<Tile> tiles)
    {
        var deconstructJobToCancel = deconstructJobs
            .Where(mj => tiles.Contains(TileManager.Get(mj)))
            .ToList();
        foreach (var deconstructJob in deconstructJobToCancel)
        {
            Object.Destroy(deconstructJob);
        }
    }
}
