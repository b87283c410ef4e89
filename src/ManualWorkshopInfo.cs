/*
 * Holds serializable, documented settings for a colonist-operated workshop. It names
 * ManualWorkshopCC as its instantiation type and sets its crafting sound and stockpile options.
 */
using System;
using UnityEngine;

[Documentation("A workshop operated by your colonists.", DocumentationAttribute.EInfoType.Building)]
[Serializable]
public class ManualWorkshopInfo : AbstractWorkshopInfo {
    public override Type InstantiationType => typeof(ManualWorkshopCC);

    [Documentation("The sound it makes when crafting.")]
    public string CraftingSound = "Construct";

    [Documentation("Require output stockpiles.")]
    public bool RequireOutputStockpiles = true;

    [Documentation("Enables the propagate to stockpiles button.")]
    public bool AllowsPropagateToStockpiles = true;
}
