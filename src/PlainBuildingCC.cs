/*
 * Declares a building type with no behaviour of its own: PlainBuildingInfo creates a
 * PlainBuildingCC, a generic building controller marked deconstructable.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation(@"Just a building without any special function.", DocumentationAttribute.EInfoType.Building)]
public class PlainBuildingInfo : BuildingInfo
{
    public override Type InstantiationType => typeof(PlainBuildingCC);
}

public class PlainBuildingCC : BuildingCC<PlainBuildingInfo>, IDeconstructable
{
    
}
