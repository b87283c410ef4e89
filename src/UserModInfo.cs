/*
 * Serializable description of a mod: its name, numeric version, load priority, required mod names
 * and tags.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Information about the mod.", DocumentationAttribute.EInfoType.ModDescription)]
public class UserModInfo : ComponentInfo {
    [CheckInjection]
    [Documentation("Name of the mod.", DocumentationAttribute.EInfoType.Unspecified)]
    public string ModName;
    /// <summary>
    /// Defaults to 0.1 and, being a float, cannot hold a multi-part version string.
    /// </summary>
    [Documentation(@"Version number", DocumentationAttribute.EInfoType.Unspecified)]
    public float Version = 0.1f;
    [Documentation(@"Loading priority of this mod. Lower priority = loaded earlier. If your mod depends on no other mod, leave this at 0. If your mod depends on another mod, make sure your priority number is higher than the other mod's priority.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Priority;
    [CanBeNull]
    [Documentation("Optional: Names of required other mods.", DocumentationAttribute.EInfoType.Unspecified)]
    public string[] Required;
    /// <summary>
    /// Without explicit tags a mod is tagged Other; Required stays null when no dependencies are
    /// listed.
    /// </summary>
    [CanBeNull]
    [Documentation("Tags to be attached to this item. Tags can be: Item, Animal, Gameplay, Workshop, Vehicle, Terrain, Diorama, Other, Building, Farming, Bundle", DocumentationAttribute.EInfoType.Unspecified)]
    public string[] Tags = new string[1] { "Other" };
}
