/*
 * Answers spatial queries over the tile grid held by TileManager, turning rectangles, object
 * positions, circles and squares into lazily enumerated tiles. The "nearest" helpers take the
 * first matches of TilesAround(int, int), which walks outward ring by ring. Building footprints
 * come from the injected BuildabilityChecker. Random searches sample positions until a predicate
 * passes or the tries run out, and FindPosition looks for a free square of tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

[Bind(scene: 63)]
public class TileEnumerator
{
    //inejct
    [Inject, NotNull] private BuildabilityChecker buildabilityChecker;

    [NotNull]
    public IEnumerable<Tile> TilesIn(Rect rect)
    {
        // Bounds are rounded and the range is half-open: a Rect at (0,0) of size 3×2 yields x 0..2
        // and y 0..1, six tiles, column by column. Off-map tiles are skipped.
        for (var x = Mathf.RoundToInt(rect.xMin); x < Mathf.RoundToInt(rect.xMax); x++)
        {
            for (var y = Mathf.RoundToInt(rect.yMin); y < Mathf.RoundToInt(rect.yMax); y++)
            {
                var tile = TileManager.Get(in x, in y);
                if(tile!=null)
                    yield return tile;
            }
        }
    }

    ///gets tiles covered by the entities bounding box
    [NotNull]
    public IEnumerable<Tile> GetCoveredTiles([NotNull] GameObject gameObject, int padding = 0)
    {
        if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
        return GetCoveredTiles(gameObject, gameObject.GetObjectType(), padding);
    }

    ///gets tiles covered by the entities bounding box
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public IEnumerable<Tile> GetCoveredTiles([NotNull] GameObject gameObject, [NotNull] ObjectType type, int padding = 0)
    {
        if (gameObject == null) throw new ArgumentNullException("gameObject");
        // The anchor is the tile under the object's rounded x/z position. An object off the map,
        // or one without a transform, yields an empty array rather than null.
        var tile = TileManager.Get(in gameObject);
        if (tile == null) return new Tile[0];
        var trans = gameObject.transform;
        if (trans == null) return new Tile[0];
        // Yaw is rounded to whole degrees before the footprint lookup, so 89.6° becomes 90.
        var rot = Mathf.RoundToInt(trans.rotation.eulerAngles.y);
        
        return this.buildabilityChecker.TilesCoveredByBuilding(type, tile, rot, padding);
    }

    ///gets nearest tile which matches condition lambda
    ///or null if no such tile exists
    [CanBeNull]
    public Tile NearestTileWhere([NotNull] GameObject gameobject,
        [NotNull] Func<Tile, bool> condition, int maxrange = 30)
    {
        // Nearest means first in TilesAround's ring order, not true distance. Null means nothing
        // within maxrange matched, or the object is off the map.
        return TilesAround(gameobject, maxrange).FirstOrDefault(condition);
    }

    ///gets nearest count tiles which matches condition lambda
    [NotNull]
    public IEnumerable<Tile> NearestTilesWhere([NotNull] GameObject gameobject,
        [NotNull] Func<Tile, bool> condition, int count = 1, int maxrange = 30)
    {
        // Tiles are tested only as the caller enumerates, stopping after count matches. A count of
        // zero or less yields nothing.
        return TilesAround(gameobject, maxrange).Where(condition).Take(count);
    }

    ///gets nearest free solid unreserved tile
    [CanBeNull]
    public Tile NearestAccessibleFreeSolidUnreservedTile([NotNull] GameObject around, int maxrange = 30)
    {
        // Unlike the actor overloads, this does not check whether an actor can reach the tile.
        return NearestTileWhere(around, (t => t != null && t.IsFreeSolidUnreservedTile()), maxrange);
    }

    ///gets nearest free solid unreserved tile
    [CanBeNull]
    public Tile NearestAccessibleFreeSolidUnreservedTile(
        [NotNull] GameObject around, [NotNull] ActorCC actor, int maxrange = 30)
    {
        return NearestTileWhere(around, (t => t != null
                                              && actor.CanAccess(t)
                                              && t.IsFreeSolidUnreservedTile()), maxrange);
    }

    [NotNull]
    public IEnumerable<Tile> NearestAccessibleFreeSolidUnreservedTiles(
        [NotNull] GameObject around, [NotNull] ActorCC actor, int count = 1, int maxrange = 30)
    {
        return NearestTilesWhere(around, (t => t != null
                                               && actor.CanAccess(t)
                                               && t.IsFreeSolidUnreservedTile())
            , count, maxrange);
    }

    [CanBeNull]
    public Tile NearestAccessibleFreeSolidUnreservedTile(
        [NotNull] ActorCC actor, int maxrange = 30)
    {
        if (actor == null) throw new ArgumentNullException(nameof(actor));
        // Centred on the actor itself and stricter than the other overloads: the tile must also be
        // Available and FreeOfItems.
        return NearestTileWhere(actor.gameObject, (t => t != null
                                                         && actor.CanAccess(t)
                                                         && t.IsFreeSolidUnreservedTile()
                                                         && t.Available()
                                                         && t.FreeOfItems()), maxrange);
    }


    ///gets a random (within maxrange) tile matching condition lambda
    /// or null if none found after tries
    [CanBeNull]
    public Tile RandomTileAroundWhere([NotNull] GameObject gameobject
        , [NotNull] Func<Tile, bool> condition, int maxrange = 10, int tries = 100)
    {
        for (var t = 0; t < tries; t++)
        {
            // Offsets are uniform in the square from -maxrange to maxrange. The circle check below
            // keeps only points on the disk, so about 21% of samples (1 - π/4) are discarded, and
            // each one still uses up a try.
            var x = UnityEngine.Random.value * maxrange * 2f - maxrange;
            var y = UnityEngine.Random.value * maxrange * 2f - maxrange;
            if (x * x + y * y > maxrange * maxrange) continue;
            var tile = TileManager.Get(in gameobject, in x, in y);
            if (tile != null && condition(tile)) return tile;
        }

        return null;
    }

    ///gets all tiles in a circle around object (continental metric interpolation)
    ///the center "first" tile is included
    [NotNull, ItemNotNull]
    public IEnumerable<Tile> TilesAround(
        [NotNull] GameObject gameobject, int maxrange = 10, Vector2 bias=default )
    {
        var t = TileManager.Get(gameobject);
        if (t != null)
            return TilesAround(t.x + (int)bias.x, t.y + (int)bias.y, maxrange);
        return new Tile[0];
    }

    ///gets all tiles in a circle around object (continental metric interpolation)
    ///works, but is slowish. Do not use this in loops, it returns all surrounding tiles.
    /// This enumerates "outwards", i e start tile is first, later tiles are further away
    /// (not strictly true but true enough?)
    /// Null tiles are not included in result unless "yieldnull" is true.
    [NotNull]
    public IEnumerable<Tile> TilesAround(int x, int y, int maxrange = 10, bool yieldnull = false)
    {
        // Ring d holds the tiles at Chebyshev distance d, visited as the left column, the right
        // column, then the bottom and top rows without their corners. Each ring is cut to dx²+dy²
        // ≤ maxrange². With maxrange 2 this yields the centre, all 8 ring-1 tiles and the four
        // axis tiles of ring 2, 13 in all. Within a ring, diagonal (-1,-1) comes before straight
        // neighbour (0,-1).
        var maxrange2 = maxrange * maxrange;
        
        var t = TileManager.Get(in x, in y);
        // With yieldnull set, off-map slots come out as null, so callers see every position in the
        // same order.
        if (t != null | yieldnull)
            yield return t;
        
        for (var d = 1; d <= maxrange; d++)
        {
            //up
            var dx = -d;
            for (var dy = -d; dy <= d; dy++)
            {
                if (dx * dx + dy * dy <= maxrange2)
                {
                    var x1 = x + dx;
                    var y1 = y + dy;
                    var tile = TileManager.Get(in x1, in y1);
                    if (tile != null | yieldnull)
                        yield return tile;
                }
            }

            //right
            dx = d;
            for (var dy = -d; dy <= d; dy++)
            {
                if (dx * dx + dy * dy <= maxrange2)
                {
                    var x1 = x + dx;
                    var y1 = y + dy;
                    var tile = TileManager.Get(in x1, in y1);
                    if (tile != null | yieldnull)
                        yield return tile;
                }
            }

            //bottom
            var dy1 = -d;
            for (dx = -d + 1; dx <= d - 1; dx++)
            {
                if (dx * dx + dy1 * dy1 <= maxrange2)
                {
                    var x1 = x + dx;
                    var y1 = y + dy1;
                    var tile = TileManager.Get(in x1, in y1);
                    if (tile != null | yieldnull)
                        yield return tile;
                }
            }

            //top
            dy1 = d;
            for (dx = -d + 1; dx <= d - 1; dx++)
            {
                if (dx * dx + dy1 * dy1 <= maxrange2)
                {
                    var x1 = x + dx;
                    var y1 = y + dy1;
                    var tile = TileManager.Get(in x1, in y1);
                    if (tile != null | yieldnull)
                        yield return tile;
                }
            }
        }
    }

    ///tries to get all blocks around if they are in a grid, maxrange should be 0.5,1.5,2.5 ...???
    ///not all blocks will be returned in cardinals and diagonals!
    [NotNull]
    public IEnumerable<Tile> TilesAroundSquare([NotNull] Tile t, float maxrange = 10f)
    {
        return TilesAroundSquare(t.x, t.y, maxrange);
    }

    ///square of size maxrange (10)
    [NotNull]
    public IEnumerable<Tile> TilesAroundSquare([NotNull] GameObject gameobject, float maxrange = 10f)
    {
        var t = TileManager.Get(in gameobject);
        if (t == null)
            return new Tile[0];
        return this.TilesAroundSquare(t, maxrange);
    }

    ///square of size "range" (11)
    [NotNull]
    public IEnumerable<Tile> TilesAroundSquare(float x, float y, float range = 11f)
    {
        // An even range cannot centre on one tile, so the centre shifts half a tile toward lower x
        // and y. With range 10, the offsets -4.5..4.5 from x-0.5 cover x-5..x+4, ten tiles. With
        // range 11, the offsets -5..5 cover eleven tiles centred on x.
        if (Math.Abs(range % 2f) < 0.1f)
        {
            x -= 0.5f;
            y -= 0.5f;
        }

        range--;
        for (var dx = -range / 2f; dx <= range / 2f; dx += 1f)
        for (var dy = -range / 2f; dy <= range / 2f; dy += 1f)
        {
            var t = TileManager.Get(x + dx, y + dy);
            if (t != null)
                yield return t;
        }
    }

    ///rectangle covering all tiles around
    [NotNull]
    public IEnumerable<Tile> TilesAroundRect(float x, float y, float rangex, float rangey)
    {
        // Uses the same even/odd centring per axis, so ranges 4×3 around integer (x, y) cover
        // x-2..x+1 and y-1..y+1.
        if (Math.Abs(rangex % 2f) < 0.1f) x -= 0.5f;
        if (Math.Abs(rangey % 2f) < 0.1f) y -= 0.5f;
        rangex--;
        rangey--;
        for (var dx = -rangex / 2f; dx <= rangex / 2f; dx += 1f)
        for (var dy = -rangey / 2f; dy <= rangey / 2f; dy += 1f)
        {
            var t = TileManager.Get(x + dx, y + dy);
            if (t != null)
                yield return t;
        }
    }

    [CanBeNull]
    public IEnumerable<Tile> FindPosition
    (int size, [NotNull] Func<Tile, bool> tileValid
        , [CanBeNull] IEnumerable<Tile> basetile
        , int mapSize, int tries = 2500)
    {
        if (tileValid == null) throw new ArgumentNullException("tileValid");
        for (var t = 0; t < tries; t++)
        {
            // Without a base, the corner comes from the middle 80% of each axis, keeping a 10%
            // edge margin.
            var x = Mathf.RoundToInt((0.1f + (0.8f * UnityEngine.Random.value)) * mapSize);
            var y = Mathf.RoundToInt((0.1f + (0.8f * UnityEngine.Random.value)) * mapSize);
            if (basetile != null)
            {
                var dist = 4;
                // With a base, the corner is instead drawn within 4 tiles of the first base tile.
                // An empty basetile makes First throw.
                x = Mathf.RoundToInt(basetile.First().NN("?").x - dist + 2 * dist * UnityEngine.Random.value) + 0;
                y = Mathf.RoundToInt(basetile.First().NN("?").y - dist + 2 * dist * UnityEngine.Random.value) + 0;
            }

            // Snaps the corner to even coordinates: 7 becomes 6, and -3 becomes -2, since the C#
            // remainder keeps the dividend's sign.
            x -= x % 2;
            y -= y % 2;
            var valid = true;
            for (var i = 0; i < size && valid; i++)
            for (var j = 0; j < size && valid; j++)
            {
                // The predicate also receives null for off-map cells. Squares overlapping the base
                // tiles are rejected.
                if (!tileValid(TileManager.Get(x + i, y + j))
                    || (basetile != null && basetile.Contains(TileManager.Get(x + i, y + j))))
                    valid = false;
            }

            if (!valid) continue;

            var l = new List<Tile>();
            // Lists size² tiles with x in the outer loop. A size of zero or less passes and
            // returns an empty list on the first try.
            for (var i = 0; i < size; i++)
            for (var j = 0; j < size; j++)
                l.Add(TileManager.Get(x + i, y + j));
            return l;
        }

        return null;
    }

    public bool IsOnShore(int px, int py)
    {
        // Returns true when every tile from the point to one map edge, along its row or column,
        // has Level at most 1. The left and lower spans exclude the point, while the right and
        // upper spans include it. At x = 0 or y = 0, a span is empty, so All is true and the point
        // is shore. An off-map tile makes the lifted comparison false.
        if (px < 0 || py < 0 || px >= TileManager.mapSize || py >= TileManager.mapSize) return false;
        return Enumerable.Range(0, px).All(x => TileManager.Get(in x, in py)?.type.Level <= 1)
               || Enumerable.Range(px, TileManager.mapSize - px).All(x => TileManager.Get(in x, in py)?.type.Level <= 1)
               || Enumerable.Range(0, py).All(y => TileManager.Get(in px, in y)?.type.Level <= 1)
               || Enumerable.Range(py, TileManager.mapSize - py).All(y => TileManager.Get(in px, in y)?.type.Level <= 1);
    }
}
