/*
 * Defines recycling workshops, which are instantiated as RecyclingWorkshopCC, and the crafting
 * sound they use, "Construct" by default.
 */
using System;
using JetBrains.Annotations;

[Documentation("A workshop operated by your colonists.", DocumentationAttribute.EInfoType.Building)]
public class RecyclingWorkshopInfo : AbstractWorkshopInfo
{
    public override Type InstantiationType => typeof(RecyclingWorkshopCC);
    
    [Documentation("The sound it makes when crafting.", DocumentationAttribute.EInfoType.Unspecified)] public string CraftingSound = "Construct";
}
