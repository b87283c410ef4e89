/*
 * Vector extension helpers: squared distance, per-axis rounding, XZ projection, mapping a
 * normalized point into a rect, and snapping a position onto the active pathfinding graph.
 */
using UnityEngine;

public static class ExtGeometry
{
    public static float Dist2(this Vector3 a, Vector3 b)
    {
        return (a - b).sqrMagnitude;
    }

    public static Vector3 Round(this Vector3 v)
    {
        return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
    }

    public static Vector2 XZ(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    public static Vector2 ApplyTransform(this Rect r, Vector2 v)
    {
        return new Vector2(r.xMin + r.width * v.x, r.yMin + r.height * v.y);
    }

    public static Vector3 NearestValidPosition(this Vector3 pos)
    {
        // Without an active pathfinder the input comes back unchanged; otherwise only x and z move
        // and y is kept.
        Vector3 vector = (!(AstarPath.active != null)) ? pos : AstarPath.active.GetNearest(pos).position;
        return new Vector3(vector.x, pos.y, vector.z);
    }
}
