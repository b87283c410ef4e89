using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A train's route as a line of track points, each with its distance from the route's start;
/// turns a distance along the route into a position, a heading and a track piece.
/// </summary>
[Serializable]
[Bind(Bind.From.New, Bind.As.Transient, true)]
public class TrackCurvePoints : ISerializationCallbackReceiver
{
    public float length;

    [NotNull, ItemNotNull] public List<TrackPoint> points = new List<TrackPoint>();

    /// <summary>
    /// Not saved; rebuilt from the points after loading.
    /// </summary>
    [NonSerialized, NotNull] public Dictionary<TrackPoint, float> distance = new Dictionary<TrackPoint, float>();

    public void Clear()
    {
        length = 0f;
        points.Clear();
        distance.Clear();
    }

    public void AddPoint([NotNull] TrackPoint point)
    {
        if (point == null) throw new ArgumentNullException(nameof(point));
        if (points.Any()) length += Vector3.Distance(points[points.Count - 1].pos, point.pos);
        points.Add(point);
        distance[point] = length;
    }

    /// <summary>
    /// Index of the last point at or before d along the route; -1 before the first point.
    /// </summary>
    private int IndexAt(float d)
    {
        var i = -1;
        while (i + 1 < points.Count && distance[points[i + 1]] <= d) i++;
        return i;
    }

    /// <summary>
    /// The piece of the next point ahead of d, or of the last point past the end; null on an empty
    /// route.
    /// </summary>
    [CanBeNull]
    public TrackCC CurrentTrack(float d) => points.Any() ? points[Mathf.Min(IndexAt(d) + 1, points.Count - 1)].trackController : null;

    /// <summary>
    /// The piece of the last point already passed at d; null before the start.
    /// </summary>
    [CanBeNull]
    public TrackCC LastTrack(float d) => IndexAt(d) is var i && i >= 0 ? points[i].trackController : null;

    public Vector3 GetPosition(float d)
    {
        if (!points.Any()) return Vector3.zero;
        var i = IndexAt(d);
        if (i < 0) return points[0].pos;
        if (i >= points.Count - 1) return points[points.Count - 1].pos;
        float from = distance[points[i]], to = distance[points[i + 1]];
        return Vector3.Lerp(points[i].pos, points[i + 1].pos, to > from ? (d - from) / (to - from) : 0f);
    }

    /// <summary>
    /// Faces along the route at d; points that coincide are skipped.
    /// </summary>
    public Quaternion GetRotation(float d)
    {
        for (var i = Mathf.Clamp(IndexAt(d), 0, Mathf.Max(points.Count - 2, 0)); i < points.Count - 1; i++)
        {
            var dir = points[i + 1].pos - points[i].pos;
            if (dir.sqrMagnitude > 0.0001f) return Quaternion.LookRotation(dir);
        }

        return Quaternion.identity;
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        var saved = points ?? new List<TrackPoint>();
        points = new List<TrackPoint>();
        distance = new Dictionary<TrackPoint, float>();
        length = 0f;
        foreach (var point in saved.Where(p => p != null)) AddPoint(point);
    }
}
