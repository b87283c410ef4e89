/*
 * Map settings that MapDifficultySettings reads to decide how many enemy camps to spawn and how
 * strong they are.
 */
using System;

[Serializable]
[DocumentationAttribute(
    "How many enemy camps to spawn on this map.", DocumentationAttribute.EInfoType.MapModifier
)]
public class DifficultyInfo : ComponentInfo
{
    /// <summary>
    /// Multiplied by the map size squared over 1000, minus one, rounded up: 1.5 on a size-100 map
    /// gives 14 camps.
    /// </summary>
    [DocumentationAttribute(
        "How many camps to spawn per 1000 map tiles.", DocumentationAttribute.EInfoType.Unspecified
    )]
    public float Density = 1.5f;

    /// <summary>
    /// Multiplied by a campaign strength factor to give the nearest camp's budget.
    /// </summary>
    [DocumentationAttribute(
        "Base difficulty. Nearest camp will have around this as a total strength. Furthest camp will have 2x.",
        DocumentationAttribute.EInfoType.Unspecified
    )]
    public float Difficulty = 50;

    /// <summary>
    /// MinSpawns is applied before MaxSpawns, so when the two conflict MaxSpawns decides.
    /// </summary>
    [DocumentationAttribute(
        "Minimum number of camps to spawn. (-1 to disable)", DocumentationAttribute.EInfoType.Unspecified
    )]
    public int MinSpawns = -1;

    [DocumentationAttribute(
        "Maximum number of camps to spawn. (-1 to disable)", DocumentationAttribute.EInfoType.Unspecified
    )]
    public int MaxSpawns = -1;
}
