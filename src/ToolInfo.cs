/*
 * Serialized settings for a tool; objects built from it get a ToolCC. TaskType is what
 * ToolCC.EquipToSlot passes to TryUnequip when swapping tools.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[Documentation("A tool or weapon.", DocumentationAttribute.EInfoType.Items)]
public class ToolInfo : ComponentInfo {
    [NotNull]
    [Documentation("Type of the tool (one of Crafting, Agriculture, Mining).", DocumentationAttribute.EInfoType.Unspecified)]
    public string TaskType = "";
    [Documentation(@"Quality level of the tool. For weapons: damage.", DocumentationAttribute.EInfoType.Unspecified)]
    public int BaseEffect = 1;

    public override Type InstantiationType => typeof (ToolCC);
}
