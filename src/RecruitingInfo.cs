using System;

[Documentation("Used for the recruiting flag", DocumentationAttribute.EInfoType.Scenery)]
public class RecruitingInfo : BuildingInfo {
  public override Type InstantiationType => typeof(RecruitingCC);
}
