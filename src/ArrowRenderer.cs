using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// The arrow on the ui/ArrowRenderer prefab: a row of segments from start to end that crawl toward
/// the end at speed. Owners move start and end; the segments follow each frame.
/// </summary>
public class ArrowRenderer : MonoBehaviour
{
    public Vector3 start;
    public Vector3 end;
    public Color color = Color.white;
    /// <summary>
    /// Segment lengths per second.
    /// </summary>
    public float speed = 1f;
    public float segmentLength = 0.5f;
    /// <summary>
    /// How far the segments have crawled, as a fraction of one segment.
    /// </summary>
    public float offset;
    [NotNull] public readonly List<Vector3> segments = new List<Vector3>();

    public void Reset()
    {
        start = end = Vector3.zero;
        offset = 0;
        segments.Clear();
    }

    public void SetPositions(Vector3 from, Vector3 to)
    {
        start = from;
        end = to;
    }

    public void UpdateSegments()
    {
        segments.Clear();
        var length = (end - start).magnitude;
        if (length <= 0) return;
        var direction = (end - start) / length;
        for (var d = offset * segmentLength; d < length; d += segmentLength) segments.Add(start + direction * d);
    }

    private void Update()
    {
        offset = (offset + speed * Time.deltaTime) % 1f;
        UpdateSegments();
    }
}
