/*
 * Map modifier data listing the identifiers of needs that the map switches off.
 */
using System;

[Serializable]
[Documentation("Needs to disable (usually for tutorials).", DocumentationAttribute.EInfoType.MapModifier)]
public class DisableNeedInfo : ComponentInfo
{
    [Documentation("List of needs to disable.", DocumentationAttribute.EInfoType.Unspecified)]
    public string[]? Identifiers;
}
