/*
 * A building definition for power generators, whose instances are created as PowerGeneratorCC
 * components.
 */
using System;
using JetBrains.Annotations;
using UnityEngine.Serialization;

// ReSharper disable once CheckNamespace
[Documentation("Building used to generate power.", DocumentationAttribute.EInfoType.Building)]
public class PowerGeneratorInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(PowerGeneratorCC);
}
