/*
 * Holds the shared tile grid and map size, and maps world positions to tiles: world x becomes grid
 * x and world z becomes grid y, each rounded to the nearest integer. Every Get overload funnels
 * into Get(int, int), which returns null off the map. GetNotNull overloads throw instead. The grid
 * and size must be set by TileManagerSetup before any lookup.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;

public static class TileManager
{
    public static bool DisableTest;
    [NotNull] public static Tile[,] tiles;
    [NotNull] public static MapSizeInfo mapSize;

    [CanBeNull]
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile Get([NotNull] in Component a)
    {
        if (a == null) return null;
        if (a.transform == null) return null;
        var pos = a.transform.position;
        var x = Mathf.RoundToInt(pos.x);
        // Height is ignored; a position at (3.4, 7, 5.6) maps to tile (3, 6).
        var y = Mathf.RoundToInt(pos.z);
        return Get(in x, in y);
    }

    [CanBeNull]
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile Get([NotNull] in GameObject a)
    {
        if (a == null) return null;
        var pos = a.transform.position;
        var x = Mathf.RoundToInt(pos.x);
        var y = Mathf.RoundToInt(pos.z);
        return Get(in x, in y);
    }

    [CanBeNull]
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile Get([NotNull] in GameObject a, in Vector3 v)
    {
        if (a == null) return null;
        var pos = a.transform.position;
        // Only the x and z parts of the offset are used.
        var x = Mathf.RoundToInt(pos.x + v.x);
        var y = Mathf.RoundToInt(pos.z + v.z);
        return Get(in x, in y);
    }

    [CanBeNull]
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile Get([NotNull] in GameObject a, in float dx, in float dy)
    {
        if (a == null) return null;
        var pos = a.transform.position;
        var x = Mathf.RoundToInt(pos.x + dx);
        // dy offsets world z, matching the grid's y axis.
        var y = Mathf.RoundToInt(pos.z + dy);
        return Get(in x, in y);
    }

    [CanBeNull]
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile Get([NotNull] in Component a, in float dx, in float dy)
    {
        if (a == null) return null;
        var pos = a.transform.position;
        var x = Mathf.RoundToInt(pos.x + dx);
        var y = Mathf.RoundToInt(pos.z + dy);
        return Get(in x, in y);
    }

    [CanBeNull]
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile Get(in Vector3 v)
    {
        var x = Mathf.RoundToInt(v.x);
        var y = Mathf.RoundToInt(v.z);
        return Get(in x, in y);
    }

    [CanBeNull]
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile Get(in float x, in float y)
    {
        var ix = Mathf.RoundToInt(x);
        var iy = Mathf.RoundToInt(y);
        return Get(in ix, in iy);
    }

    [CanBeNull]
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile Get(in int x, in int y)
    {
        // Returns null wherever mapSize.PointValid rejects the point, so lookups off the map give
        // null rather than throwing.
        return mapSize.PointValid(x, y) ? tiles[x, y] : null;
    }

    [NotNull]
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile GetNotNull([NotNull] GameObject a, Vector3 v)
    {
        // Unlike Get, these throw on a null object or transform, and on a missing tile.
        if (a == null) throw new NullReferenceException("a");
        if (a.transform == null) throw new NullReferenceException("a.transform");
        var pos = a.transform.position;
        return GetNotNull(Mathf.RoundToInt(pos.x + v.x), Mathf.RoundToInt(pos.z + v.z));
    }

    [NotNull]
    [Pure]
    public static Tile GetNotNull([NotNull] GameObject a)
    {
        if (a == null) throw new NullReferenceException("a");
        if (a.transform == null) throw new NullReferenceException("a.transform");
        var pos = a.transform.position;
        return GetNotNull(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z));
    }

    [NotNull]
    [Pure]
    public static Tile GetNotNull(Vector3 v)
    {
        var x = Mathf.RoundToInt(v.x);
        var y = Mathf.RoundToInt(v.z);
        var t = Get(in x, in y);
        if (t == null) throw new NullReferenceException("tile");
        return t;
    }

    [NotNull]
    [Pure]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile GetNotNull([NotNull] Component a)
    {
        if (a == null) throw new NullReferenceException("a");
        if (a.transform == null) throw new NullReferenceException("a.transform");
        var pos = a.transform.position;
        return GetNotNull(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z));
    }

    [NotNull]
    [Pure]
    public static Tile GetNotNull(int x, int y)
    {
        try
        {
            // A null slot throws inside the try, so it is also caught below, then logged and
            // rethrown unchanged.
            var s = tiles[x, y];
            if (s == null)
                throw new ArgumentNullException($"Tile null at {x}{y}");
            return s;
        }
        catch (Exception e)
        {
            // Failures are classified after the fact: an unallocated grid becomes
            // NullReferenceException and an off-map point becomes ArgumentException. Anything else
            // is logged and rethrown with its original stack.
            if (tiles == null)
                throw new NullReferenceException("tiles");
            if (!mapSize.PointValid(x, y))
                throw new ArgumentException($"Tile outside map {x}{y}.");
            Debug.LogException(e);
            throw;
        }
    }
}
