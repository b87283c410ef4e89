/*
 * Spawn rules for scenery objects: where on the map, on which tiles and height levels, from which
 * tier and how often an object appears. CanSpawnOn is the shared tile filter, used by
 * CanSpawnScenery, which adds an occupancy test, and by CalcSpawnFrequency, which scales the base
 * frequency by matching spawn modifiers and returns 0 when tier or tile rules spawning out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Documentation("Adding this to an object will cause it to be automatically spawned onto maps.", DocumentationAttribute.EInfoType.Scenery)]
public class SpawnerInfo : ComponentInfo {
    [Documentation("Relative spawning frequency.", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpawnFrequency;

    [Documentation("Require specific height level.", DocumentationAttribute.EInfoType.Unspecified)]
    public int RequireLevel = -1;

    [Documentation("Minimum number of spawns relative to map size (e.g. 0.0001).", DocumentationAttribute.EInfoType.Unspecified)]
    public float SpawnMinimum;

    [Documentation("Set the exact number of spawns. Overrides SpawnMinimum and SpawnFrequency.", DocumentationAttribute.EInfoType.Unspecified)]
    public int ExactSpawnNumber;

    [Documentation("Where on the map should it spawn? (Only x-coordinate).", DocumentationAttribute.EInfoType.Unspecified)]
    public float MinX;

    [Documentation("Where on the map should it spawn? (Only x-coordinate).", DocumentationAttribute.EInfoType.Unspecified)]
    public float MaxX = 1f;

    [Documentation("Fix the spawn rotation to an angle (-1 for random).", DocumentationAttribute.EInfoType.Unspecified)]
    public int FixedRotation = -1;

    [NotNull]
    [Documentation("Number range of objects per spawn (e.g. 3:5 trees).", DocumentationAttribute.EInfoType.Unspecified)]
    public NumRange SpawnClusterSize = new NumRange(0, 0);

    [Documentation("How spread apart are things in a spawn cluster.", DocumentationAttribute.EInfoType.Unspecified)]
    public int SpawnClusterExtent = 1;

    [CanBeNull]
    [Documentation("Tiles types on which it can spawn.", DocumentationAttribute.EInfoType.Unspecified)]
    public string[] SpawnTiles;

    [CanBeNull]
    [Documentation("Height levels on which it can spawn. (0=ocean, 1=water, 2=sand, 3=grass, 4=soil, 5=rock)", DocumentationAttribute.EInfoType.Unspecified)]
    public int[] SpawnLevels;

    [Documentation("Minimum tier to spawn (0 = all, 1=grassland, 2=desert, 3=dark...)", DocumentationAttribute.EInfoType.Unspecified)]
    public int SpawnMinimumTier;

    [Documentation("Spawn in clumps (e.g. rocks).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool SpawnCohesive;

    [Documentation("Spawn on top of other objects (e.g. clay and ore).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool CanSpawnOnOtherItems;

    [Documentation("Only spawn where your people can go.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool RequireWalkable;

    [Documentation("Only spawn where there is water access to the edge of the map.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool NeedsToBeOnShore;

    /// <summary>
    /// Only the x component of the argument is tested, inclusively against MinX and MaxX, which
    /// default to the whole 0 to 1 range.
    /// </summary>
    public bool CanSpawnAtPosition(Vector2 mapsizeInfo) {
        return mapsizeInfo.x >= MinX && mapsizeInfo.x <= MaxX;
    }

    public float CalcSpawnFrequency([NotNull] TileInfo tiletype, [CanBeNull] [ItemNotNull] List<SpawnModifierInfo> spawnmodifiers, int tier) {
        if (tiletype == null) throw new ArgumentNullException("tiletype");

        var frequency = SpawnFrequency;
        // The tier test runs before modifiers, so a type below SpawnMinimumTier gets 0 even with a
        // boosting modifier.
        if (tier < SpawnMinimumTier) return 0f;

        if (spawnmodifiers != null) {
            foreach (var modifier in spawnmodifiers) {
                // Each modifier string holds comma-separated name*factor entries; for name tree,
                // "tree*2,rock*0.5" multiplies by 2, and several matching entries or modifiers
                // multiply together. A matching entry must contain '*' and a factor.
                foreach (var entry in ExtensionMethods.CommaSplit(modifier.SpawnModifiers)) {
                    if (name == entry.Split('*')[0]) {
                        frequency *= ExtensionMethods.ToFloat(entry.Split('*')[1].NN());
                    }
                }
            }
        }

        // A tile this type cannot spawn on returns 0 whatever the modifiers produced.
        if (!CanSpawnOn(tiletype)) return 0f;
        return frequency;
    }

    public bool CanSpawnScenery(Tile tile) {
        // && binds tighter than ||: the tile must allow the type and be free or, when
        // CanSpawnOnOtherItems is set, hold at most one object.
        return CanSpawnOn(tile.type) && (TileExt.Free(tile) || CanSpawnOnOtherItems && tile.stuffOnTile.Count() <= 1);
    }

    public bool CanSpawnOn([CanBeNull] TileInfo ti) {
        if (ti == null) return false;
        // A null or empty SpawnTiles or SpawnLevels list imposes no restriction; otherwise the
        // tile's name and Level must appear in them.
        if (SpawnTiles != null && SpawnTiles.Length > 0 && !SpawnTiles.Contains(ti.name)) return false;
        if (SpawnLevels != null && SpawnLevels.Length > 0 && !SpawnLevels.Contains(ti.Level)) return false;
        return true;
    }
}
