/*
 * Describes one enemy camp as data carried by object types: the tiles it may stand on and three
 * recipe strings for what appears there. EnemyCampSpawner uses CanSpawnOn both to filter candidate
 * points and to choose a camp for a chosen tile.
 */
using System;
using System.Linq;
using JetBrains.Annotations;

[Serializable]
[DocumentationAttribute(
    "Information on the setup of a single enemy camp.", DocumentationAttribute.EInfoType.Scenery
)]
public class EnemyCampInfo : ComponentInfo
{
    [DocumentationAttribute(
        "Tile types on which it can spawn.", DocumentationAttribute.EInfoType.Unspecified
    )]
    [CanBeNull]
    public string[] SpawnTiles = null;

    public bool CanSpawnOn([NotNull] TileInfo ti)
    {
        if (ti == null) throw new ArgumentNullException(nameof(ti));
        // A null or empty SpawnTiles accepts every tile; otherwise the tile name must match an
        // entry exactly, case included.
        if (SpawnTiles != null && SpawnTiles.Length != 0)
        {
            if (SpawnTiles?.Contains(ti.name) != true)
            {
                return false;
            }
        }

        return true;
    }

    [NotNull]
    [DocumentationAttribute(
        "Things that will be spawned, e.g. 2*Pig,1*RecruitingFlag", DocumentationAttribute.EInfoType.Unspecified
    )]
    public string ToSpawn = "";

    /// <summary>
    /// EnemyCampSpawner splits this on commas and looks each entry up by name as one type, drawing
    /// from them at random until the strength budget is met.
    /// </summary>
    [NotNull]
    [DocumentationAttribute(
        "What enemies need to be defeated ", DocumentationAttribute.EInfoType.Unspecified
    )]
    public string EnemySpawn = "";

    /// <summary>
    /// Spawned as player faction, then switched to neutral and idled, and handed to the camp's
    /// claim components as captives.
    /// </summary>
    [NotNull]
    [DocumentationAttribute(
        "What captured colonists/animals should spawn here? ", DocumentationAttribute.EInfoType.Unspecified
    )]
    public string FriendlySpawn = "";
}
