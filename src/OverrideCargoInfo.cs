/*
 * Map modifier data for test setups: a tier and the progress within it, extra XP levels for
 * friendly units, and a string of colonists to add.
 */
using System;

[Serializable]
[Documentation("Override cargo with target production (usually for testing).", DocumentationAttribute.EInfoType.MapModifier)]
public class OverrideCargoInfo : ComponentInfo
{
    [Documentation("Tier.", DocumentationAttribute.EInfoType.Unspecified)]
    public int Tier;
    [Documentation("Add XP level to all friendlies.", DocumentationAttribute.EInfoType.Unspecified)]
    public float AddXPLevels = 0;
    [Documentation("Progression within tier.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Progress = 1.0f;
    [Documentation("Colonists to add.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Colonists = "";
}
