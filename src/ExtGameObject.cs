using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Null, tile, position and distance helpers for game objects, components and the interfaces
/// they implement. Unity's null rule applies: a destroyed object counts as null.
/// </summary>
public static class ExtGameObject
{
    [Pure]
    public static bool IsNull<T>([CanBeNull] this T o) => o == null || o is Object unityObject && unityObject == null;

    [Pure]
    public static bool IsNotNull<T>([CanBeNull] this T o) => !o.IsNull();

    /// <summary>
    /// The object itself while it lives, null once destroyed, so that ?. works on Unity objects.
    /// </summary>
    [CanBeNull]
    [Pure]
    public static T Real<T>([CanBeNull] this T o) where T : class => o.IsNull() ? null : o;

    [CanBeNull]
    public static Transform RealTransform([CanBeNull] this GameObject go) => go.IsNull() ? null : go.transform.Real();

    [CanBeNull]
    public static Transform RealTransform([CanBeNull] this Component c) => c.IsNull() ? null : c.transform.Real();

    [NotNull]
    public static Transform RealTransformNotNull([CanBeNull] this GameObject go) => go.RealTransform().NN("transform");

    /// <summary>
    /// The tile under a game object, component or world position (a tile is its own tile); null off
    /// the map.
    /// </summary>
    [CanBeNull]
    public static Tile GetTile([CanBeNull] this object o)
    {
        switch (o)
        {
            case Tile tile: return tile;
            case GameObject go: return go.IsNull() ? null : TileManager.Get(go);
            case Component c: return c.IsNull() ? null : TileManager.Get(c);
            case Vector3 v: return TileManager.Get(v);
            default: return null;
        }
    }

    [NotNull]
    public static Tile GetTileNotNull([CanBeNull] this object o) =>
        o.GetTile() ?? throw new NullReferenceException($"No tile for {o}");

    /// <summary>
    /// The tile at (x, y) in the building's own frame, turned with the building.
    /// </summary>
    [CanBeNull]
    public static Tile GetTileRelativeToBuilding([NotNull] this GameObject go, float x, float y) =>
        TileManager.Get(go, go.SafeRotation() * new Vector3(x, 0, y));

    /// <summary>
    /// World position; the origin for a destroyed or missing object instead of an exception.
    /// </summary>
    public static Vector3 SafePosition([CanBeNull] this object o)
    {
        switch (o)
        {
            case GameObject go: return go.IsNull() ? Vector3.zero : go.transform.position;
            case Component c: return c.IsNull() || c.transform == null ? Vector3.zero : c.transform.position;
            case Tile tile: return new Vector3(tile.x, 0, tile.y);
            case Vector3 v: return v;
            case Vector2 p: return new Vector3(p.x, 0, p.y);
            default: return Vector3.zero;
        }
    }

    public static Quaternion SafeRotation([CanBeNull] this object o)
    {
        switch (o)
        {
            case GameObject go: return go.IsNull() ? Quaternion.identity : go.transform.rotation;
            case Component c: return c.IsNull() || c.transform == null ? Quaternion.identity : c.transform.rotation;
            default: return Quaternion.identity;
        }
    }

    /// <summary>
    /// Squared distance on the map plane (x and z; a Vector2 or tile gives x and z directly), for
    /// comparing against squared ranges.
    /// </summary>
    [Pure]
    public static float Dist2([CanBeNull] this object a, [CanBeNull] object b)
    {
        var pa = a.SafePosition();
        var pb = b.SafePosition();
        return (pa.x - pb.x) * (pa.x - pb.x) + (pa.z - pb.z) * (pa.z - pb.z);
    }

    [Pure]
    public static float Dist2([CanBeNull] this Component c, float x, float y)
    {
        var p = c.SafePosition();
        return (p.x - x) * (p.x - x) + (p.z - y) * (p.z - y);
    }

    [NotNull]
    public static IEnumerable<T> OrderByDistanceTo<T>([NotNull] this IEnumerable<T> list, [NotNull] object target) =>
        list.OrderBy(e => e.Dist2(target));

    /// <summary>
    /// Whether the main camera sees the point; for culling sounds, effects and animations.
    /// </summary>
    public static bool IsVisible([CanBeNull] this Transform t)
    {
        var camera = Camera.main;
        if (t.IsNull() || camera.IsNull()) return false;
        var p = camera.WorldToScreenPoint(t.position);
        return p.z > 0 && p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
    }

    /// <summary>
    /// True while the object is still a construction site.
    /// </summary>
    public static bool UnderConstruction([NotNull] this GameObject go) => go.HasComponent<ConstructionJobCC>();

    public static void SetEnabled([CanBeNull] this Behaviour behaviour, in bool enabled)
    {
        if (behaviour.IsNotNull()) behaviour.enabled = enabled;
    }

    public static bool IsOfType([NotNull] this ObjectType type, [CanBeNull] GameObject go) =>
        go.IsNotNull() && go.HasMeta() && go.GetObjectType() == type;
}

/// <summary>
/// Static forms used by some callers.
/// </summary>
public static class Ext
{
    public static float Dist2([CanBeNull] object a, [CanBeNull] object b) => ExtGameObject.Dist2(a, b);
}
