/*
 * Data record for buildable objects, with one field per placement or construction rule; each
 * field's meaning sits in its Documentation attribute, which also tags the class as Building info.
 */
using System;

/// <summary>
/// Serializable lets Unity and .NET serializers write and read the public fields as plain data.
/// </summary>
[Serializable]
[Documentation("Things that can be built.", DocumentationAttribute.EInfoType.Building)]
public class BuildingRecipeInfo : ComponentInfo
{
	[Documentation("List of items needed to build it.", DocumentationAttribute.EInfoType.Unspecified)]
	public string Ingredients;
	[Documentation("Tool level required to build (0-1=hand, 2=wood, 3=iron...), (Note: ignored for building upgrades).", DocumentationAttribute.EInfoType.Unspecified)]
	public int RequiredToolLevel;
	[Documentation("Is built instantly (e.g. depot exits/entries). Should only be used when the building requires no ingredients.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool InstaBuild;
	[Documentation("Building twice removes previous instance.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool ToggleBuild;
	[Documentation("Can be built outside of your territory, e.g. outpost bonfires.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool CanBuildOutsideTerritory;
	[Documentation("Can be built on sand and other solid tiles.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool CanBuildOnAllSolidGround;
	[Documentation("Can only be built on fertile tiles.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool RequireFertileGround;
	/// <summary>
	/// MultiBuild is a count for colonists building, while MultiPlacement below is a separate
	/// switch for the player's area drag; the two are set independently.
	/// </summary>
	[Documentation("Colonists can build multiple instances in one go.", DocumentationAttribute.EInfoType.Unspecified)]
	public int MultiBuild;
	[Documentation("The player can place multiple instances by dragging an area.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool MultiPlacement;
	/// <summary>
	/// BuildAbove and VariationBasedOnTile are kept as raw strings; their contents are interpreted
	/// by whatever reads this record.
	/// </summary>
	[Documentation("Build above resource (o.g. oil well).", DocumentationAttribute.EInfoType.Unspecified)]
	public string BuildAbove;
	[Documentation("Map of tile type → variation (o.g. foundations).", DocumentationAttribute.EInfoType.Unspecified)]
	public string VariationBasedOnTile;
	[Documentation("Building placement like harbors.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool HarborPlacement;
}
