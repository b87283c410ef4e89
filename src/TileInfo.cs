/*
 * Holds the settings for a floor tile type: child height, rotation, walking and building rules,
 * world-map height, color and scenery, and items to spawn on top. Each field carries its own
 * Documentation text.
 */
using JetBrains.Annotations;
using UnityEngine;

[Documentation("Info for floor tiles.", DocumentationAttribute.EInfoType.Terrain)]
public class TileInfo : ComponentInfo {
    [Documentation("Height of every item/building on this tile.")]     public float ChildHeight;

    [Documentation("Fixed rotation (otherwise random).")]              public bool FixedRotation;

    /// <summary>
    /// Walkable and Wanderable default to true, while the other flags default to false.
    /// </summary>
    [Documentation("Can actors walk here?")]                           public bool Walkable = true;

    [Documentation("Will actors wander here?")]                        public bool Wanderable = true;

    [Documentation("Can build normal buildings here.")]                public bool BuildableGround;

    [Documentation("Can place items here and build things like bonfires.")]
    public bool SolidGround;

    [Documentation("Ships can drive here.")]                               public bool Water;

    [Documentation("Can build farms here.")]                           public bool Fertile;

    [Documentation("Height level (0-1 = ocean/water, 2=sand, 3 = grass/main, 4-5=mountains)")]
    public int Level;

    [Documentation("Height of the tile on the world map")]             public float WMHeight;

    /// <summary>
    /// Tiles without a configured color show as black on the world map.
    /// </summary>
    [Documentation("Color of the tile on the world map")]              public Color WMColor = Color.black;

    [Documentation("Scenery block for the world map, frequency,color,height,width")]
    public string WMScenery = "";

    [Documentation("Items to always spawn on top, e.g. earth -> mountain).")]
    public string SpawnOnTop;
}
