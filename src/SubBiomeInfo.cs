/*
 * Data component describing a sub biome: its frequency range, minimum spawn count, the terrain it
 * spawns on, and the lists of terrain and objects it places.
 */
using JetBrains.Annotations;

/// <summary>
/// Serializable lets Unity's and .NET's serializers handle its public fields.
/// </summary>
[System.Serializable]
[Documentation("Adds sub biomes, e.g. oases in deserts.", DocumentationAttribute.EInfoType.Terrain)]
public class SubBiomeInfo : ComponentInfo
{
    [Documentation(
         "Frequency with which this biome is spawned (in % of tiles, e.g. 0.0005.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float MinFrequency;

    [Documentation(
         "Frequency with which this biome is spawned (in % of tiles, e.g. 0.0005.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float MaxFrequency;
    
    [Documentation(
         "Minimum number of spawns",
         DocumentationAttribute.EInfoType.Unspecified)]
    public int MinSpawns;
    
    [Documentation(
         "On which terrain should this be spawned?",
         DocumentationAttribute.EInfoType.Unspecified)]
    public string SpawnOn = null!;

    [Documentation(
         "List of terrain to spawn, e.g. 10*Floor_Water,10*Floor_Grass",
         DocumentationAttribute.EInfoType.Unspecified)]
    public string TerrainToSpawn = null!;

    [Documentation(
         "List of objects to spawn, e.g. 3*Tree,2*Turtle",
         DocumentationAttribute.EInfoType.Unspecified)]
    public string ObjectsToSpawn = null!;
}
