/*
 * Map modifier data listing the identifiers of UI buttons that the map locks.
 */
using System;

[Serializable]
[Documentation("UI Buttons to lock (usually for tutorials).", DocumentationAttribute.EInfoType.MapModifier)]
public class LockButtonInfo : ComponentInfo
{
    [Documentation("List of buttons to lock.", DocumentationAttribute.EInfoType.Unspecified)]
    public string[]? Identifiers;
}
