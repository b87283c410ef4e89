/*
 * Holds social-building data: flags for whether it also satisfies food or drink needs, and an
 * Animation name that defaults to "Sit". Instances are created as SocialBuildingCC.
 */
using System;

[Documentation(@"A social building like a tavern fulfills the colonists' social/leisure activity.", DocumentationAttribute.EInfoType.Building)]
public class SocialBuildingInfo : BuildingInfo
{
    [Documentation(@"Satisfies food need (e.g. restaurant).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool SatisfiesFood;
    [Documentation(@"Satisfies drink need (e.g. cocktail bar).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool SatisfiesDrink;
    [Documentation(@"Satisfies drink need (e.g. cocktail bar).", DocumentationAttribute.EInfoType.Unspecified)]
    public string Animation = "Sit";
    public override Type InstantiationType => typeof(SocialBuildingCC);
}
