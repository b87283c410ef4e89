/*
 * Settings for PlantCC and its placement: crop or tree flags, total grow time, day and night
 * growth rates, water usage, random orientation and optional restrictions on ground tile and farm.
 * CanGrowHere applies the ground tile restriction to a set of tiles.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Documentation("Thing that grows over time.", DocumentationAttribute.EInfoType.Scenery)]
public class PlantInfo : ComponentInfo {

	public override Type InstantiationType => typeof(PlantCC);

	[Documentation("Can be grown in farm.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool IsCrop;
	[Documentation("Can be grown in grove.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool IsTree;

	[Documentation("Tile until fully grown.", DocumentationAttribute.EInfoType.Unspecified)]
	public float GrowTime = 60;

	[Documentation("Growth rate at day time.", DocumentationAttribute.EInfoType.Unspecified)]
	public float GrowthRateDay = 1.0f;
	[Documentation("Growth rate at night time.", DocumentationAttribute.EInfoType.Unspecified)]
	public float GrowthRateNight = 0.0f;
 
	[Documentation("Factor of water usage. 1 = water once per plant.", DocumentationAttribute.EInfoType.Unspecified)]
	public float WaterUsage = 1.0f;

	[Documentation("Random rotation of planted crops/trees.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool RandomOrientation = true;

	[Documentation("Only grows on specific ground tile. Leave empty for no restriction.", DocumentationAttribute.EInfoType.Unspecified)]
	public string GrowsOnTile;	// empty for all tiles
	[Documentation("Only grows in specified autofarm/grove. Leave empty for no restriction.", DocumentationAttribute.EInfoType.Unspecified)]
	public string OnlyGrowIn;    // empty for all

	public bool CanGrowHere([NotNull] System.Collections.Generic.IEnumerable<Tile> tiles) {
		if (string.IsNullOrEmpty(GrowsOnTile)) {
			return true;
		}

		// Uses a substring test, so GrowsOnTile can hold several names, e.g. "Grass,Sand" accepts
		// a tile named "Sand"; any single matching tile is enough, and an empty tile set gives
		// false.
		return tiles.Any(t => t != null && GrowsOnTile.Contains(t.FarmTypeName));
	}

}
