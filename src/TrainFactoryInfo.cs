/*
 * Describes the train factory building, whose instances are created as TrainFactoryCC.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Documentation("Train factory.", DocumentationAttribute.EInfoType.Building)]
public class TrainFactoryInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(TrainFactoryCC);
}
