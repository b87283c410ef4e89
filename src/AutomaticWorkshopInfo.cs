/*
 * Workshop type whose buildings are created as AutomaticWorkshopCC components.
 */
using System;

[Documentation("A workshop that produces automatically given it has the required inputs.", DocumentationAttribute.EInfoType.Building)]
public class AutomaticWorkshopInfo : AbstractWorkshopInfo
{
    public override Type InstantiationType => typeof(AutomaticWorkshopCC);
}
