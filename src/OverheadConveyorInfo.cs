/*
 * Configures an overhead conveyor piece: whether it is a station, and the cart type that the
 * spawner creates on a network's first node. It instantiates as OverheadConveyorCC.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Documentation("Track or station of an overhead conveyor network.", DocumentationAttribute.EInfoType.Building)]
public class OverheadConveyorInfo : BuildingInfo
{
    [Documentation("Is it a station?", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Station;

    [NotNull]
    [Documentation("Type of the cart to spawn in this network.", DocumentationAttribute.EInfoType.Unspecified)]
    public string CartPrefab;

    public override Type InstantiationType => typeof(OverheadConveyorCC);
}
