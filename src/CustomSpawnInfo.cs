/*
 * Map modifier data describing one spawn group: what to spawn, its faction, whether it is the main
 * player spawn, and which tiles may receive it. CanSpawnOn applies the tile-name and height-level
 * filters to a candidate tile.
 */
using System;
using System.Linq;
using JetBrains.Annotations;

[Documentation("Adds a specific custom spawn (e.g. items, monsters etc.) to the map.", DocumentationAttribute.EInfoType.MapModifier)]
public class CustomSpawnInfo : ComponentInfo
{
    [CanBeNull]
    [Documentation("Tile types on which it can spawn.", DocumentationAttribute.EInfoType.Unspecified)]
    public string[]? SpawnTiles;
    
    [CanBeNull]
    [Documentation("Height levels on which it can spawn. (0=ocean, 1=water, 2=sand, 3=grass, 4=soil, 5=rock)", DocumentationAttribute.EInfoType.Unspecified)]
    public int[]? SpawnLevels;
    
    [NotNull]
    [Documentation("Things that will be spawned, e.g. 2*Pig,1*RecruitingFlag", DocumentationAttribute.EInfoType.Unspecified)]
    public string ToSpawn = "";
    
    [NotNull]
    [Documentation("If recruiting flag is spawned: What enemies need to be defeated ", DocumentationAttribute.EInfoType.Unspecified)]
    public string EnemySpawn = "";
    
    [Documentation("Faction of things in this spawn group: Player, Enemy or Neutral.", DocumentationAttribute.EInfoType.Unspecified)]
    public Faction Faction = Faction.Neutral;
    
    [Documentation("Is this the main player spawn point?", DocumentationAttribute.EInfoType.Unspecified)]
    public bool MainPlayerSpawn = false;

    /// <summary>
    /// Both filters must pass, and a null or empty array disables its filter. Example: SpawnTiles
    /// null and SpawnLevels {2, 3} accept any tile at level 2 or 3 and reject one at level 4.
    /// </summary>
    public bool CanSpawnOn([NotNull] TileInfo ti)
    {
        if (ti == null) throw new ArgumentNullException(nameof(ti));
        if (SpawnTiles != null && SpawnTiles.Length > 0 && !SpawnTiles.Contains(ti.name)) return false;
        if (SpawnLevels != null && SpawnLevels.Length > 0 && !SpawnLevels.Contains(ti.Level)) return false;
        return true;
    }
}
