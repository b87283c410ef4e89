/*
 * Checks whether a semaphore can go on a tile's track and at what height it sits.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

/// <summary>
///     Kann ein Semaphor auf die Schiene gesetzt werden?
/// </summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class SemaphorePlacementEvaluator : BuildingPlacementEvaluator
{
    /// <summary>
    /// Returns false for a null tile, for no track, or when any track forbids semaphores. Otherwise
    /// the first track's rounded yaw must match the given rotation in either direction: a track at
    /// 270 accepts rotation 90, since 270 == 90 + 180.
    /// </summary>
    public bool Evaluate([CanBeNull] Tile tile, int rotation)
    {
        if (tile == null)
        {
            return false;
        }

        var tracksOnTile = tile.stuffOnTile.Where(s => s.GetComponent<TrackCC>()).ToArray();
        if (!tracksOnTile.Any())
        {
            return false;
        }

        if (tracksOnTile.Any(t => !t.GetComponentNotNull<TrackCC>().type.CanPlaceSemaphore))
        {
            return false;
        }

        var trackCC = tracksOnTile.First()?.GetComponent<TrackCC>();
        if (trackCC)
        {
            if (trackCC != null && trackCC.type.CanPlaceSemaphore)
            {
                var trackRotation = UnityEngine.Mathf.RoundToInt(trackCC
                    .SafeRotation().eulerAngles.y);
                if (trackRotation == rotation || trackRotation == rotation + 180 || trackRotation == rotation - 180)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    ///     Liefert die Höhe für das Semaphor
    /// </summary>
    /// <param name="tile">Position des Semaphors</param>
    /// <param name="rotation">Drehung des Gleises</param>
    public float GetHeight([CanBeNull] Tile tile, float rotation)
    {
        if (tile == null)
        {
            return 0;
        }

        // Tiles with several tracks, for example crossings, get height 0.
        var tracksOnTile = tile.stuffOnTile.Where(s => s.GetComponent<TrackCC>()).ToArray();
        if (tracksOnTile.Any() == false)
        {
            return 0;
        }

        if (tracksOnTile.Count() > 1)
        {
            return 0;
        }

        var trackCC = tracksOnTile.FirstOrDefault(t =>
        {
            var r = t.SafeRotation().eulerAngles.y;
            // The yaw must match within 1 degree, modulo 360. For r = 90 and rotation = 450, (90 -
            // 450) % 360 is 0, so it matches.
            return Math.Abs((r - rotation) % 360) < 1;
        })?.GetComponent<TrackCC>();
        if (trackCC == null)
        {
            return 0;
        }

        // 0.9166 is returned only when the track type's first connection has a y above 0.5. All
        // other cases give 0.
        if (trackCC.type.Connections[0].y > 0.5f)
        {
            return 0.9166f;
        }

        return 0;
    }
}
