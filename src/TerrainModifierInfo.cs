using JetBrains.Annotations;

/// <summary>
/// Change the realtive frequency of the different terrain types.
/// </summary>
[System.Serializable]
[Documentation("Change the realtive frequency of the different terrain types.", DocumentationAttribute.EInfoType.MapModifier)]
public class TerrainModifierInfo : ComponentInfo
{
    /// <summary>
    /// List of 6 numbers for each terrain type. E.g. 1,1,1,1,2,2 for extra mountains.
    /// </summary>
    [NotNull, Documentation("List of 6 numbers for each terrain type. E.g. 1,1,1,1,2,2 for extra mountains.")]
    public float[] TerrainFrequencyModifiers = new float[0];
    /// <summary>
    /// Force rainbow (line wise terrains)
    /// </summary>
    [Documentation("Force rainbow (line wise terrains)")]
    public bool ForceRainbow;
}
