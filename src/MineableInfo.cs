/*
 * Serializable description of a mineable object, such as tool, time and yields. SystemType routes
 * entities of this kind to MineableContentCreator, which fills their content when they are added.
 */
#region

using System;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

#endregion

[Serializable]
[Documentation("Things that can be mined, e.g. trees", DocumentationAttribute.EInfoType.Scenery)]
public class MineableInfo : ComponentInfo {

    [Documentation("Tool type required to mine this.")]
    [NotNull]
    public string RequiredToolType = "Mining";

    [Documentation("Base time required to mine this object.")]
    public int TimeToMine = 30;

    /// <summary>
    /// Parsed with Util.ParseRecipeString into item names; null means no fixed items.
    /// </summary>
    [Documentation("List of things you get from mining.")]
    public string MinesTo;
    [Documentation("Thing to spawn after last element is mined.")]
    public string SpawnOnRemove;

    [Documentation("Tool level required to mine. (0-1=hand, 2=wood, 3=iron...)")]
    public int RequiredToolLevel;

    /// <summary>
    /// Number of random items of the current campaign tier added to each entity's content.
    /// </summary>
    [Documentation("List of random loot you get from mining.")]
    public int RandomLootAmount;

    /// <summary>
    /// When set, the content lives on the tile's first object rather than on this object.
    /// </summary>
    [Documentation("Attach to underlying object, e.g. ore -> soil tile.")]
    public bool AttachToSoil;

    [Documentation("Show in tooltips as a typical source to get the mined items.")]
    public bool ShowInUI = true;

    public override Type SystemType => typeof(MineableContentCreator);
}
