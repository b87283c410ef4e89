/*
 * Turns a station type's Tracks text into platforms. Each non-blank line is one platform, and each
 * ';'-separated "x,z" entry in it is an offset. The offset is rotated by the station's rotation
 * and added to its position to find a tile. The track on each tile is then looked up in the
 * injected track collection, in the same order as the tiles.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
 
public class TrainStationPlatformInfo
{
    [NotNull] public List<Tile> tiles;
    [NotNull] public List<TrackCC> tracks;

    [NotNull]
    public TrackCC Midpoint()
    {
        // For 5 tracks, (5 - 1) / 2 gives index 2; for 4 tracks, 1.5 rounds to 2.
        return tracks[Mathf.RoundToInt(((tracks.Count - 1) / 2f))].NN(nameof(Midpoint));
    }

    [NotNull, ItemCanBeNull]
    public IEnumerable<TrackCC> Endpoints()
    {
        // With a single track it is yielded twice; with none, enumeration throws.
        yield return tracks[0];
        yield return tracks[tracks.Count - 1];
    }
}

[Bind]
public class TrainStationPlatformInfoBuilder {
    [Inject][NotNull][ItemNotNull] private List<TrackCC> trackCollection;

    public List<TrainStationPlatformInfo> Build([NotNull] TrainStationInfo type, [NotNull] TrainStationCC trainStationCc)
    {
	    if (type == null) throw new ArgumentNullException(nameof(type));
	    if (trainStationCc == null) throw new ArgumentNullException(nameof(trainStationCc));
	    return 
			    type.Tracks.Split('\n')
			    .Where(e => !string.IsNullOrWhiteSpace(e))
			    .Select(e => ToInfo(e.Trim(), trainStationCc))
			    .ToList()
		;
    }

    private TrainStationPlatformInfo ToInfo([NotNull] string s, [NotNull] TrainStationCC trainStation)
    {
	    if (s == null) throw new ArgumentNullException(nameof(s));
	    if (trainStation == null) throw new ArgumentNullException(nameof(trainStation));
	    var info = new TrainStationPlatformInfo();
	    info.tiles = s.Split(';').Where(e => e != null).Select(ss => ToTile(ss, trainStation)).ToList();
	    // A tile with no track gives a null entry, so tracks can hold nulls in tile order.
	    info.tracks = info.tiles.Select(t => trackCollection.FirstOrDefault(e => TileManager.GetNotNull(e) == t)).ToList();
	    if (info.tracks == null) throw new Exception($"No platform found for {s} and {trainStation}.");
	    return info;
    }

    private Tile ToTile([NotNull] string ss, [NotNull] TrainStationCC trainStation)
    {
	    if (ss == null) throw new ArgumentNullException(nameof(ss));
	    if (trainStation == null) throw new ArgumentNullException(nameof(trainStation));
	    // Only the first two numbers are used, so "2,-1" gives the offset (2, 0, -1); with fewer
	    // than two numbers, indexing throws.
	    var sss = ss.Split(',').Where(e => e != null).Select(e => e.ToFloat()).ToArray();
	    var t = new Vector3(sss[0], 0f, sss[1]);
	    return TileManager.GetNotNull(trainStation.SafePosition() + trainStation.SafeRotation() * t);
    }
}
