/*
 * Splits the track network into segments: runs of connected tracks bounded by junction tiles,
 * where a junction is any sub-tile that holds a semaphore. Invalidate only clears the valid flag.
 * The next query through CheckSegments rebuilds by flood-filling from each unclaimed track, then
 * makes every locomotive's train re-reserve. Invalidate is registered with everySecondSecond at
 * injection.
 */
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
public class TrackSegmentManager
{
    [Inject] [NotNull] [ItemNotNull] private List<LocomotiveCC> locomotives;
    [Inject] [NotNull] [ItemNotNull] private List<TrackCC> tracks;
    [Inject] [NotNull] [ItemNotNull] private List<SemaphoreCC> semaphores;
    [Inject] [NotNull] private TrackNetworkManager networkManager;
    [Inject] [NotNull] private EverySecondSecondManager everySecondSecond;

    [NotNull] [ItemNotNull] private List<TrackSegment> trackSegments = new List<TrackSegment>();

    private bool valid;

    [NotNull] [ItemNotNull]
    public List<TrackSegment> GetTrackSegments()
    {
        CheckSegments();
        return trackSegments;
    }

    [NotNull]
    public IEnumerable<TrackSegment> ConnectedSegments([NotNull] TrackSegment seg)
    {
        // Reads the current list without rebuilding it. A segment counts as connected if it covers
        // any of seg's connecting tiles, which are the tiles just beyond its junctions.
        return trackSegments.Where(s => s != seg && s.tiles.Any(t => seg.connectingTiles.Contains(t)));
    }

    [Inject]
    void Init()
    {
        everySecondSecond.Register(Invalidate, null, "Invalidate");
    }

    public void Invalidate()
    {
        valid = false;
    }

    void CheckSegments()
    {
        if (!valid)
        {
            UpdateSegments();
            ForceRereservation();
        }
    }

    void UpdateSegments()
    {
        // This is set first because FindTrackWithoutSegment calls IsJunctionPoint, which calls
        // CheckSegments; leaving it false would recurse into another rebuild.
        valid = true;
        foreach (TrackSegment f in this.trackSegments)
        {
            // Segments handed out earlier are flagged as stale so their holders can tell they are
            // no longer in the list.
            f.invalid = true;
        }

        trackSegments.Clear();
        // Each pass claims one connected component, so the loop ends once every non-junction track
        // belongs to a segment.
        for (TrackCC track = FindTrackWithoutSegment(); track != null; track = FindTrackWithoutSegment())
        {
            trackSegments.Add(CreateSegmentForTrack(track));
        }

        foreach (LocomotiveCC e in locomotives)
        {
            e.train?.curveManager.ReserveSegments(0);
        }
    }

    public void ForceRereservation()
    {
        foreach (LocomotiveCC t in locomotives)
        {
            t.train?.curveManager.ReserveSegments(1);
            t.train?.curveManager.SetReservationDirty();
        }
    }

    public bool IsJunctionPoint([CanBeNull] SubTile tile)
    {
        CheckSegments();
        return tile != null && semaphores.Any(t => t.SubTile.Equals(tile));
    }
    [NotNull]
    TrackSegment CreateSegmentForTrack([NotNull] TrackCC tws)
    {
        if (tws == null)
            throw new ArgumentNullException(nameof(tws));
        var (tracks, connectingTiles, coveredTiles) = FindConnectedTracks(tws);
        return new TrackSegment(tracks, connectingTiles, coveredTiles);
    }

    private (List<TrackCC>, List<SubTile>, List<SubTile>) FindConnectedTracks([NotNull] TrackCC tws)
    {
        if (tws == null)
            throw new ArgumentNullException(nameof(tws));

        List<SubTile> tiles = new List<SubTile> { tws.SubTile };
        List<SubTile> jp = new List<SubTile>();

        var boundaryTiles = new List<SubTile> { tws.SubTile };
        // Limits expansion to 100 frontier rounds; tiles farther than that from the start are not
        // added in this call.
        int maxIterations = 100;
        int iterations = 0;

        while (boundaryTiles.Any() && iterations < maxIterations)
        {
            iterations++;
            // The next frontier is the sub-tiles of tracks linked in trackNodes to tracks on the
            // current frontier. Tracks missing from trackNodes contribute nothing.
            IEnumerable<SubTile> subTiles = tracks
                .Where(t => boundaryTiles.Contains(t.SubTile))
                .ToList()
                .Where(e => e != null && networkManager.trackNodes.ContainsKey(e))
                .SelectMany(e => networkManager.trackNodes[e].NN("?").connectedNodes.Where(n => n.track != null))
                .Select(n => n.track.SubTile);

            // Junction tiles are recorded but never added to the frontier, so the fill stops at
            // semaphores.
            jp.AddRange(subTiles.Where(IsJunctionPoint));
            boundaryTiles = subTiles.Except(tiles).Where(e => e != null && !IsJunctionPoint(e)).ToList();
            tiles.AddRange(boundaryTiles);
        }

        // Connecting tiles are the neighbours of the junctions reached, minus this segment's own
        // tiles, so they lie beyond the junctions.
        var allSemaphores = jp
            .SelectMany(ct => tracks
                .Where(t => t != null && ct != null && ct.Equals(t.SubTile) && networkManager.trackNodes.ContainsKey(t))
                .SelectMany(t => networkManager.trackNodes[t]?.connectedNodes)
                .Where(n => n != null && n.track != null)
                .Select(n => n.track.SubTile))
            .Except(tiles)
            .Distinct();
        return (tracks.Where(t => tiles.Contains(t.SubTile)).ToList(), allSemaphores.Distinct().ToList(), tiles);
    }
    [CanBeNull]
    TrackCC FindTrackWithoutSegment()
    {
        // Junction tracks are excluded, so they never seed a segment and stay outside all
        // segments.
        return tracks.FirstOrDefault(t =>
            t != null && trackSegments.None(s => s != null && s.tracks.Contains(t)) && !IsJunctionPoint(t.SubTile));
    }

    [CanBeNull]
    public TrackSegment GetSegment([NotNull] TrackCC arg)
    {
        CheckSegments();
        return trackSegments.FirstOrDefault(s => s != null && s.tracks.Contains(arg));
    }

    [CanBeNull]
    public TrackSegment GetSegment([NotNull] Tile arg) => GetSegment(arg.SubTileLow);
    [CanBeNull]
    public TrackSegment GetSegment([NotNull] SubTile arg)
    {
        CheckSegments();
        return trackSegments.FirstOrDefault(s => s.tiles.Contains(arg));
    }

    [NotNull, ItemNotNull]
    public IEnumerable<TrackSegment> GetSegments([NotNull] IEnumerable<SubTile> getCoveredTiles)
    {
        CheckSegments();
        // Tiles with no segment, such as junction tiles, yield null and are dropped. Distinct
        // collapses tiles that share a segment.
        return getCoveredTiles.Select(GetSegment).Distinct().NotNull();
    }
}
