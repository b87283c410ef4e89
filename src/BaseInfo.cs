/*
 * Holds the general per-type settings shared by every kind of object: footprint, tier, collision,
 * faction, save and visibility flags, plus text lists for extra spawns, substitutes and the select
 * sound. It is a plain data class deriving from ComponentInfo, so it also carries name and
 * DefinedFields; it has no logic of its own, and each field keeps its default unless overwritten.
 */
using UnityEngine;

[Documentation("Basic/universal object information.", DocumentationAttribute.EInfoType.General)]
public class BaseInfo : ComponentInfo {
    /// <summary>
    /// Footprint edge length in tiles; ModelVerticeCountChecker divides a model's vertex count by
    /// Size twice, so Size 2 turns 2000 vertices into 500 per tile, and Size must not be 0 there.
    /// </summary>
    [Documentation("How many tiles are occupied by this object in either direction.", DocumentationAttribute.EInfoType.Unspecified)]
    public int Size = 1;

    [Documentation("Use if a building is not square. Leave empty/as 0 if square. ", DocumentationAttribute.EInfoType.Unspecified)]
    public int SizeWidth;

    [Documentation("Additional height to be added to other items on this tile.", DocumentationAttribute.EInfoType.Unspecified)]
    public float AddHeightForItems;

    [Documentation("Tier this item belongs to.", DocumentationAttribute.EInfoType.Unspecified)]
    public int Tier = 1;

    [Documentation("Add a collider. This will prevent colonists and other creatures from walking through this object.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AddCollider;

    [Documentation("Prevent object from spawning (for modding).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool PreventSpawn;

    [Documentation("Register in object repository. Should usually be true except for UI elements.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool RegisterToRepository = true;

    /// <summary>
    /// The global:: prefix makes the initializer name the Faction type rather than this field of
    /// the same name.
    /// </summary>
    [Documentation("Default faction (Player, Neutral, Enemy)", DocumentationAttribute.EInfoType.Unspecified)]
    public Faction Faction = global::Faction.Neutral;

    [Documentation("Is saved to save file.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Serializable = true;

    [Documentation("Invisible in user interface.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool InvisibleToUser;

    [Documentation("Allow static batching.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool AllowBatching = true;

    [Documentation("Only buildable via upgrading.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool CannotBuildDirectly;

    [Documentation("Visible even when inside fog of war.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IgnoreFogOfWar;

    [Documentation("Can be selected by clicking on it.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Selectable;

    [Documentation("Scenery that is automatically removed when something is built on top, e.g. a worm.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool IsAutoRemoveScenery;

    /// <summary>
    /// Kept as raw text; this class neither parses nor validates the comma-separated entries.
    /// </summary>
    [Documentation("Other objects to spawn alongside (e.g. the tracks in the train station). List of ObjectType,relx,rely,relz,rot, multiple lines with one entry per line", DocumentationAttribute.EInfoType.Unspecified)]
    public string AdditionalSpawns;

    [Documentation("Substitutes for this item. Used for recommendations. (,-separated list of types.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Substitutes;

    [Documentation("Sound to be played when the object is selected.", DocumentationAttribute.EInfoType.Unspecified)]
    public string SoundOnSelect;
}
