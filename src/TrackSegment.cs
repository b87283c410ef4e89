using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

/// <summary>
/// A stretch of track between semaphores; trains reserve whole segments ahead of them.
/// </summary>
public class TrackSegment
{
    [NotNull, ItemNotNull] public readonly List<TrackCC> tracks;

    /// <summary>
    /// Sub-tiles just beyond the semaphores bordering this segment; they lie in the neighbouring
    /// segments.
    /// </summary>
    [NotNull, ItemNotNull] public readonly List<SubTile> connectingTiles;

    [NotNull, ItemNotNull] public readonly List<SubTile> tiles;

    /// <summary>
    /// Set when the segment manager rebuilds its segments; holders must look theirs up again.
    /// </summary>
    public bool invalid;

    [NotNull, ItemNotNull] private readonly List<Train> reservingTrains = new List<Train>();

    public TrackSegment([NotNull] List<TrackCC> tracks, [NotNull] List<SubTile> connectingTiles, [NotNull] List<SubTile> coveredTiles)
    {
        this.tracks = tracks.NN(nameof(tracks));
        this.connectingTiles = connectingTiles.NN(nameof(connectingTiles));
        tiles = coveredTiles.NN(nameof(coveredTiles));
    }

    /// <summary>
    /// The live list; trains add and remove themselves.
    /// </summary>
    [NotNull, ItemNotNull]
    public List<Train> GetReservingTrains() => reservingTrains;

    public bool IsReserved() => reservingTrains.Any(t => t != null);

    public bool ReservedByOtherTrain([CanBeNull] Train train) => reservingTrains.Any(t => t != null && t != train);
}
