/*
 * Building settings for the conveyor belt effect: effect height and effect path, instantiated as
 * ConveyorBeltModelUpdaterCC.
 */
using System;

[Documentation("Creates the conveyor belt effect. ", DocumentationAttribute.EInfoType.Building)]
public class ConveyorBeltModelUpdaterInfo : BuildingInfo {
    [Documentation("Height of effect.")] public float Height;

    [Documentation("Name of the effect to apply")]
    public string Effect = "effects/ConveyorBeltStraight/ConveyorBeltStraight";

    public override Type InstantiationType => typeof(ConveyorBeltModelUpdaterCC);
}
