/*
 * Serializable component describing a map modifier's grouping, UI display and spawning.
 * MapModifierRepo reads Group, GroupIsMandatory and AutoSpawn to sort modifiers, and it reads
 * Description to pick out terrain modifiers.
 */
using JetBrains.Annotations;

[DocumentationAttribute("A map modifier controls the map generation process or adds objectives and goals.", DocumentationAttribute.EInfoType.MapModifier)]
[System.Serializable]
public class ModifierInfo : ComponentInfo
{
	[DocumentationAttribute("Group of this modifier. Only one modifier of a given group can be active at the same time (e.g. map size)", DocumentationAttribute.EInfoType.Unspecified)]
	public string Group;

	[DocumentationAttribute("A map needs to have one of these. (e.g. map size)", DocumentationAttribute.EInfoType.Unspecified)]
	public bool GroupIsMandatory;

	[DocumentationAttribute("Is default of given group.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool GroupDefault;

	[DocumentationAttribute("Order in which group items are placed.", DocumentationAttribute.EInfoType.Unspecified)]
	public float GroupIndex;

	[DocumentationAttribute("Icon to use in UI.", DocumentationAttribute.EInfoType.Unspecified)]
	public string Icon = "";

	[DocumentationAttribute("Description key.", DocumentationAttribute.EInfoType.Unspecified)]
	public string Description = "";

	[DocumentationAttribute("Name of the introductory text key.", DocumentationAttribute.EInfoType.Unspecified)]
	public string IntroText = "";

	[DocumentationAttribute("Visible in the custom map screen.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool Visible = true;

	[DocumentationAttribute("Spawns on random maps. (vs. only when selected manually on the custom map screen)", DocumentationAttribute.EInfoType.Unspecified)]
	public bool SpawnOnRandomMaps = true;

	[DocumentationAttribute("Automatically add one of this group to every map?", DocumentationAttribute.EInfoType.Unspecified)]
	public bool AutoSpawn = true;
}
