/*
 * Definition data for a track semaphore building: how many segments ahead it inspects, which
 * object type serves as its gate and where the gate sits, with SemaphoreCC as the instantiated
 * type.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Documentation(
    "A semaphore for train tracks.",
    DocumentationAttribute.EInfoType.Building)]
public class SemaphoreInfo : BuildingInfo {
    [Documentation(
        "How many segments to look ahead (used for pre-signals).",
        DocumentationAttribute.EInfoType.Unspecified)]
    public int LookAhead = 1;

    [Documentation(
        "Type to use as gate.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public string GateType;

    [Documentation(
        "Relative position of gate.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3 GatePosition;

    public override Type InstantiationType => typeof(SemaphoreCC);
}
