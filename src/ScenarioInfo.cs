using System;
using JetBrains.Annotations;

/// <summary>
/// A fixed scenario consisting of multiple modifiers.
/// </summary>
[System.Serializable]
[Documentation("A fixed scenario consisting of multiple modifiers.", DocumentationAttribute.EInfoType.Scenario)]
public class ScenarioInfo : ComponentInfo
{
    /// <summary>
    /// Icon to show in UI.
    /// </summary>
    [CanBeNull, Documentation("Icon to show in UI.")]
    public string Icon;
    /// <summary>
    /// Number of scenario (for sorting in UI).
    /// </summary>
    [Documentation("Number of scenario (for sorting in UI).")]
    public int Number;
    /// <summary>
    /// List of modifiers.
    /// </summary>
    [NotNull, Documentation("List of modifiers.")]
    public string[] Modifiers = new string[0];
    /// <summary>
    /// Description string.
    /// </summary>
    [NotNull, Documentation("Description string.")]
    public string Description="";
    /// <summary>
    /// Seed of the map. Leave at 0 for random seed.
    /// </summary>
    [Documentation("Seed of the map. Leave at 0 for random seed.")]
    public int MapSeed;

    /// <summary>
    /// Is tutorial? For metrics and inclusion in tutorial menu.
    /// </summary>
    [Documentation("Is tutorial? For metrics and inclusion in tutorial menu.")]
    public bool Tutorial;
}
