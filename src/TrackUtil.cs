/*
 * Turns an ordered list of tracks into one sequence of track points, orienting each track's points
 * so consecutive tracks join end to start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class TrackUtil
{
    [NotNull]
    public IEnumerable<TrackPoint> PathToTrackpoints([NotNull] List<TrackCC> path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));
        List<TrackPoint> points = new List<TrackPoint>();
        // The path needs at least two tracks. The first track is sorted farthest-first from the
        // second track's first point, so it ends at the point nearest that track.
        TrackPoint pointFromSecondTrack = path[1].NN("?").TranslatedPoints[0];
        var firstPoints = path[0].NN("?").TranslatedPoints
            .Where(e => e != null)
            .OrderByDescending(tp => tp.pos.Dist2(pointFromSecondTrack));

        points.AddRange(firstPoints);
        var last = firstPoints.Last();

        if (last == null)
            throw new NullReferenceException(nameof(last));

        foreach (var track in path.Skip(1))
        {
            TrackPoint last1 = last;
            // Each later track is sorted to start nearest the previous final point.
            var pt = track.TranslatedPoints
                .Where(e => e != null)
                .OrderBy(tp => tp.pos.Dist2(last1));
            last = pt.Last();
            points.AddRange(pt);
        }

        return points;
    }

    Vector3 p;
}
