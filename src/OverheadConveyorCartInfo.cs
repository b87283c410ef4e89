/*
 * Holds an overhead conveyor cart's settings: the hook type, the horizontal and vertical speeds
 * the cart job moves at, and the raised and lowered hook heights it moves between to load and drop
 * items. It instantiates as OverheadConveyorCartCC.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Documentation("An overhead conveyor cart.", DocumentationAttribute.EInfoType.Vehicle)]
public class OverheadConveyorCartInfo : BuildingInfo
{
    [NotNull]
    [Documentation("Type to use as hook.", DocumentationAttribute.EInfoType.Unspecified)]
    public string HookPrefab;

    [Documentation("Speed at which the cart travels.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Speed = 1f;

    [Documentation("Vertical speed of the cart.", DocumentationAttribute.EInfoType.Unspecified)]
    public float VerticalSpeed = 1f;

    /// <summary>
    /// Also the hook's starting height; the job treats a height within 0.1 of this as reached.
    /// </summary>
    [Documentation("Height when raised.", DocumentationAttribute.EInfoType.Unspecified)]
    public float HeightElevated = 0.75f;

    [Documentation("Height when lowered.", DocumentationAttribute.EInfoType.Unspecified)]
    public float HeightLowered = -0.125f;

    public override Type InstantiationType => typeof(OverheadConveyorCartCC);
}
