/*
 * Building type data for a water sprinkler whose Area is its square reach in each direction;
 * instances are created as WaterSprinklerCC.
 */
using System;
using Zenject;
using Object = UnityEngine.Object;

[Documentation("A water sprinkler.", DocumentationAttribute.EInfoType.Building)]
public class WaterSprinklerInfo : BuildingInfo {
    [Documentation("Area that is sprinkled (square effect, extent in either direction).", DocumentationAttribute.EInfoType.Unspecified)]
    public int Area;

    public override Type InstantiationType => typeof(WaterSprinklerCC);
}
