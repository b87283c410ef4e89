using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Adds a terrain type to the game.
/// </summary>
[System.Serializable]
[Documentation("Adds a terrain type to the game.", DocumentationAttribute.EInfoType.Terrain)]
public class TerrainInfo : ComponentInfo
{
    /// <summary>
    /// Fixed seed of the map. Leave empty for random seed.
    /// </summary>
    [Documentation("Fixed seed of the map. Leave empty for random seed.")]
    public int? Seed;
    /// <summary>
    /// List of 6 different floor type names by height, e.g. Floor_Ocean,Floor_Water,Floor_Sand,Floor_Grass,Floor_Earth,Floor_Earth.
    /// </summary>
    [NotNull, Documentation("List of 6 different floor type names by height, e.g. Floor_Ocean,Floor_Water,Floor_Sand,Floor_Grass,Floor_Earth,Floor_Earth.")]
    public string[] FloorByHeight = new string[0];
    /// <summary>
    /// Relative frequency of the 6 floog types, e.g. 0.6,0.1,0.15,0.4,0.1,0
    /// </summary>
    [NotNull, Documentation("Relative frequency of the 6 floog types, e.g. 0.6,0.1,0.15,0.4,0.1,0")]
    public float[] TerrainFrequencies = new float[0];
    /// <summary>
    /// What percentage of the tiles will spawn things?
    /// </summary>
    [Documentation("What percentage of the tiles will spawn things?")]
    public float SpawnDensity;
    /// <summary>
    /// Position of this terrain type on the world map, e.g. 0.5,0.5
    /// </summary>
    [NotNull, Documentation("Position of this terrain type on the world map, e.g. 0.5,0.5")]
    public float[] PositionInWorld = new float[0];
    /// <summary>
    /// Color of UI arrow: Set Task.
    /// </summary>
    [Documentation("Color of UI arrow: Set Task.")]
    public Color ColorSettlerActiveTask = new Color(0, 1, 0);
    /// <summary>
    /// Color of UI arrow: Stockpile Connection (in).
    /// </summary>
    [Documentation("Color of UI arrow: Stockpile Connection (in).")]
    public Color ColorStockpileConnectionIn = new Color(0.81f, 0.85f, 0);
    /// <summary>
    /// Color of UI arrow: Stockpile Connection (in).
    /// </summary>
    [Documentation("Color of UI arrow: Stockpile Connection (in).")]
    public Color ColorStockpileConnectionOut = new Color(0.85f, 0.53f, 0);
    /// <summary>
    /// Color of UI arrow: Logistics Connection.
    /// </summary>
    [Documentation("Color of UI arrow: Logistics Connection.")]
    public Color ColorLogisticsConnection = new Color(0.2f, 0.65f, 0.85f);
    /// <summary>
    /// Audio track to be played at the center of the map.
    /// </summary>
    [Documentation("Audio track to be played at the center of the map.")]
    public string ambiencetrackcenter;
    /// <summary>
    /// Indication of the difficulty of this terrain.
    /// </summary>
    [Documentation("Indication of the difficulty of this terrain.")]
    public int Tier;
    /// <summary>
    /// Music playlist (currently empty = grassland, desert = desert. :)
    /// </summary>
    [Documentation("Music playlist (currently empty = grassland, desert = desert. :)", DocumentationAttribute.EInfoType.Unspecified)]
    public string MusicPlaylist;
}
