using System;

[Documentation("Used for the rally flag", DocumentationAttribute.EInfoType.Scenery)]
public class RallyInfo : BuildingInfo {
  public override Type InstantiationType => typeof(RallyCC);
}
