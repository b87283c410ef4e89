/*
 * Places game objects on tiles and arranges items that share a stacking tile.
 * UpdateHeightAndPosition sets the base position, taking the height from GetHeightForObject unless
 * an exact position is given. DoStack then uses the item's index in tile.itemsOnTile as its slot.
 * ManualStack adds that slot's offset, chosen by the item's StackType through
 * GetPositionAndRotation, to the current position, so the base position must be set first and
 * stacking applied only once.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null)]
// ReSharper disable twice ArrangeTypeModifiers
public class ObjectPositionManager {
    /// <summary>
    /// Throws NullReferenceException for a null tile or go. Tile x maps to world x and tile y to
    /// world z. Stacked items get their rotation from DoStack even when updateRotation is false.
    /// </summary>
    public void UpdateHeightAndPosition (
        [NotNull] Tile tile,
        [NotNull] GameObject go,
        Vector3? exactPosition = null,
        bool updateRotation = true) {
        if (tile == null) {
            throw new NullReferenceException(nameof(tile));
        }

        if (go == null) {
            throw new NullReferenceException(nameof(go));
        }

        Vector3 position3 = exactPosition ??
                            new Vector3(tile.x, GetHeightForObject(tile, go), tile.y);

        if (updateRotation) {
            go.transform.NN()
                .SetPositionAndRotation(position3, Quaternion.identity);
        } else {
            go.transform.NN().transform.position = position3;
        }

        if (!tile.SupportsStacking) {
            return;
        }

        if (!go.HasMeta()) {
            return;
        }

        if (!go.GetObjectType().IsItem) {
            return;
        }

        DoStack(tile, go);
    }

    /// <summary>
    /// Yaw for each slot in ArrangeCross: the lower pair (slots 0 and 1) turns 90 degrees and the
    /// upper pair (slots 2 and 3) stays at 0, so the two pairs lie crosswise.
    /// </summary>
    [NotNull] private readonly Vector3[] CrossRotations = {
        new Vector3(0f, 90f, 0f),
        new Vector3(0f, 90f, 0f),
        new Vector3(0f, 0f, 0f),
        new Vector3(0f, 0f, 0f)
    };

    /// <summary>
    /// The current item count is the index the next item would take. For example, two items on a
    /// Cross tile give index 2, which is yaw 0. Returns 0 when the tile does not stack, or when go,
    /// its meta or its item info is missing.
    /// </summary>
    public float RotationForNextItem ([NotNull] Tile tile, [NotNull] GameObject go) {
        if (!tile.SupportsStacking) {
            return 0.0f;
        }

        if (go == null || !go.HasMeta()) {
            return 0.0f;
        }

        int countAlreadyInStack = tile.itemsOnTile.Count();

        ItemInfo itemInfo = go.GetObjectType().itemInfo;

        if (itemInfo == null) {
            return 0.0f;
        }

        Quaternion rotation = GetPositionAndRotation(itemInfo, countAlreadyInStack).Item2;

        return rotation.eulerAngles.y;
    }

    public void DoStack ([NotNull] Tile tile, [CanBeNull] GameObject go) {

        if (go == null || !go.HasMeta()) {
            return;
        }

        ItemInfo itemInfo = go.GetObjectType().itemInfo;

        if (itemInfo == null) {
            Debug.LogException(new Exception($"Item info is null for {go}."));
            return;
        }

        if (!tile.itemsOnTile.NotNull().Contains(go)) {
            Debug.LogException(new Exception($"Item not it tile.itemsOnTile {go}."));
            return;
        }

        int position = tile.itemsOnTile.NotNull().IndexOf(go);

        // An index at or past HighStackCountCalc is logged and moved to slot 0, so the item
        // overlaps the first one.
        if (position >= itemInfo.HighStackCountCalc) {
            Debug.LogError(
                $"Too many items on tile: {go.name} rc={tile.reservationCount} " +
                $"rch={tile.reservationCountHarbour} iot={tile.itemsOnTile.Count()} " +
                $"pos={position} hsc={itemInfo.HighStackCountCalc}");
            position = 0;
        }

        if (position < 0) {
            return;
        }

        ManualStack(go, itemInfo, position);
    }

    /// <summary>
    /// Adds the offset to the current position, so a second call without resetting the position
    /// shifts the item again. The rotation is replaced, not added to.
    /// </summary>
    public void ManualStack ([NotNull] GameObject go,  [NotNull] ItemInfo itemInfo, int positionOnStack) {
        if (go.transform == null) {
            return;
        }

        (Vector3 temp3, Quaternion temp4) = GetPositionAndRotation(itemInfo, positionOnStack);

        go.transform.position += temp3;

        go.transform.rotation = temp4;
    }

    /// <summary>
    /// "Beside" and "EndlessStack" share one layout. An unknown or null type gives no offset and
    /// identity rotation.
    /// </summary>
    public (Vector3, Quaternion) GetPositionAndRotation ([NotNull] ItemInfo itemInfo, int positionOnStack) {
        switch (itemInfo.StackType) {
            case "Cross":
                return ArrangeCross(itemInfo, positionOnStack);
            case "Beside":
                return ArrangeEndlessStack(itemInfo, positionOnStack);
            case "Pair":
                return ArrangePair(itemInfo, positionOnStack);
            case "EndlessStack":
                return ArrangeEndlessStack(itemInfo, positionOnStack);
            case "Pyramid":
                return ArrangePyramid(itemInfo, positionOnStack);
            default:
                return (Vector3.zero, Quaternion.identity);
        }
    }

    /// <summary>
    /// Six slots, all turned 90 degrees, with d = StackDist/12 and h = StackHeight/12: three at z =
    /// -d, 0 and +d, two at height h with z = -d/2 and +d/2, and one at 2h. Every index above 5
    /// shares the top slot.
    /// </summary>
    private static (Vector3, Quaternion) ArrangePyramid([NotNull] ItemInfo itemInfo, int positionOnStack) {

        if (positionOnStack > 5) {
            positionOnStack = 5;
        }

        Vector3[] positions = {
            new Vector3(0, 0, -itemInfo.StackDist / 12.0f), new Vector3(0, 0, 0),
            new Vector3(0, 0, itemInfo.StackDist / 12.0f) , new Vector3(0, itemInfo.StackHeight / 12.0f, -0.5f * itemInfo.StackDist / 12.0f),
            new Vector3(0, itemInfo.StackHeight / 12.0f,  0.5f * itemInfo.StackDist / 12.0f), new Vector3(0, 2f * itemInfo.StackHeight / 12.0f, 0)
        };

        return (positions[positionOnStack], Quaternion.Euler(0, 90, 0));
    }

    /// <summary>
    /// Index 1 gets (-d, 0, -d) at yaw 0. Every other index gets (+d, 0, +d) at yaw 180, with d =
    /// StackDist/12.
    /// </summary>
    private static (Vector3, Quaternion) ArrangePair([NotNull] ItemInfo itemInfo, int positionOnStack) {
        return positionOnStack == 1
                   ? (new Vector3(-itemInfo.StackDist / 12.0f, 0, -itemInfo.StackDist / 12.0f), Quaternion.Euler(0, 0, 0))
                   : (new Vector3(itemInfo.StackDist / 12.0f, 0, itemInfo.StackDist / 12.0f), Quaternion.Euler(0, 180, 0));
    }

    /// <summary>
    /// Four corners at (±d, ±d) on each level, with each level h higher and turned 90 degrees more.
    /// For example, index 9 is level 2, corner 1, which gives (-d, 2h, +d) at yaw 180.
    /// </summary>
    private static (Vector3, Quaternion) ArrangeEndlessStack([NotNull] ItemInfo itemInfo, int positionOnStack) {
        Vector3[] positions = {
            new Vector3(-itemInfo.StackDist / 12.0f, 0, -itemInfo.StackDist / 12.0f), new Vector3(-itemInfo.StackDist / 12.0f, 0, +itemInfo.StackDist / 12.0f),
            new Vector3(itemInfo.StackDist / 12.0f, 0, -itemInfo.StackDist / 12.0f), new Vector3(itemInfo.StackDist / 12.0f, 0, +itemInfo.StackDist / 12.0f)
        };

        int levelInPyramid = Mathf.FloorToInt(positionOnStack / 4.0f);

        return (new Vector3(positions[positionOnStack % 4].x, levelInPyramid * itemInfo.StackHeight / 12.0f,
                    positions[positionOnStack % 4].z),
                Quaternion.Euler(0f, levelInPyramid % 4 * 90f, 0f));
    }

    /// <summary>
    /// Each block of four items spans two layers. Slots 0 and 1 sit at z = -d/2 and +d/2, slots 2
    /// and 3 sit one h higher at x = -d/2 and +d/2, and each block rises 2h above the last. For
    /// example, index 6 is block 1, slot 2, which gives (-d/2, 3h, 0).
    /// </summary>
    private (Vector3, Quaternion) ArrangeCross([NotNull] ItemInfo itemInfo, int positionOnStack) {
        float levelHeight = Mathf.Floor(positionOnStack / 4.0f) * itemInfo.StackHeight / 12.0f * 2;
        positionOnStack %= 4;
        Vector3[] positions =
        {
            new Vector3(0, levelHeight, -itemInfo.StackDist / 12.0f / 2.0f),
            new Vector3(0, levelHeight, +itemInfo.StackDist / 12.0f / 2.0f),
            new Vector3(-itemInfo.StackDist / 12.0f / 2.0f, itemInfo.StackHeight / 12f + levelHeight, 0),
            new Vector3(+itemInfo.StackDist / 12.0f / 2.0f, itemInfo.StackHeight / 12f + levelHeight, 0)
        };
        return (positions[positionOnStack], Quaternion.Euler(CrossRotations[positionOnStack]));
    }

    /// <summary>
    /// Returns 0 for null input, an object without meta, or an exception. A HeightOverride more
    /// than 0.01 away from -1 is returned directly, so -1 means no override. Example: ChildHeight
    /// 0.5 and one other object adding 0.2 at scale 1 give about 0.7, or about 0.2 on a belt tile.
    /// </summary>
    public float GetHeightForObject ([CanBeNull] Tile tile, [CanBeNull] GameObject go = null) {
        if (tile == null || go == null) {
            return 0f;
        }

        if (!go.HasMeta()) {
            return 0.0f;
        }

        ObjectType gotType = go.GetObjectType();
        if (Math.Abs(gotType.modelInfo.HeightOverride - -1f) > 0.01f) {
            return gotType.modelInfo.HeightOverride;
        }

        try{
            float height = tile.type.ChildHeight;

            // Adds a random amount below 0.001, so objects on one tile seldom get exactly the same
            // height.
            height += UnityEngine.Random.value * 0.001f;

            if (tile.foundation != null) {
                if (go != null && go.transform != null) {
                    height += tile.foundation.GetObjectType().baseInfo.AddHeightForItems * go.transform.localScale.y;
                } else {
                    height += tile.foundation.GetObjectType().baseInfo.AddHeightForItems;
                }
            }

            // An active object's HeightOverride replaces all the height built so far, foundation
            // and jitter included, and the last such object in stuffOnTile wins. An object that
            // throws is logged and skipped.
            foreach (GameObject gameObject in tile.stuffOnTile) {
                try {
                    if (!gameObject.activeSelf) {
                        continue;
                    }
                    if (!gameObject.HasMeta()) {
                        continue;
                    }
                    float or = gameObject.GetObjectType().modelInfo.HeightOverride;
                    if (gameObject != null && Math.Abs(or - -1f) > 0.01f) {
                        height = or;
                    }
                }
                catch (Exception e) {
                    Debug.LogException(new Exception(
                        $"invalid stuff on tile {tile} {tile.stuffOnTile.Count()}/{tile.stuffOnTile.Count()}",
                        e));
                }
            }

            if (tile.belt != null) {
                height -= tile.type.ChildHeight;
            }


            // Each other active object adds its AddHeightForItems scaled by go's y scale, not by
            // its own.
            foreach (GameObject gameObject in tile.stuffOnTile) {
                try {
                    if (!gameObject.activeSelf) {
                        continue;
                    }

                    if (!gameObject.HasMeta()) {
                        continue;
                    }

                    if (gameObject != go) {
                        if (go.transform != null) {
                            height += gameObject.GetObjectType().baseInfo.AddHeightForItems * go.transform.localScale.y;
                        } else {
                            height += gameObject.GetObjectType().baseInfo.AddHeightForItems;
                        }
                    }
                }
                catch (Exception e) {
                    Debug.LogException(new Exception(
                        $"invalid stuff on tile {tile} {tile.stuffOnTile.Count()}/{tile.stuffOnTile.Count()}",
                        e));
                }
            }

            return height;
        }
        catch (Exception e) {
            Debug.LogException(e);
            return 0f;
        }
    }
}
