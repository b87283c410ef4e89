/*
 * A farm zone for trees: it skips tilling and watering, accepts tree tiles, offers tree types as
 * products and plants only where both coordinates are even.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class GroveZoneCC : FarmZoneCC
{
	public override bool NeedsTilling => false;
	public override bool NeedsWatering => false;

	public override string FenceObjectName()
	{
		return "FenceGrove";
	}

	public override bool TileValid(Tile t)
	{
		return farmBuildabilityChecker.TileValid(t, true);
	}

	public override bool PlantOnTile(Tile t)
	{
		if (t == null) throw new ArgumentNullException("t");
		// Example: (2,4) is planted, while (3,4) and (2,5) are ignored.
		return t.x % 2 == 0 && t.y % 2 == 0;
	}

	public override IEnumerable<ObjectType> GetPossibleProducts()
	{
		return
			objectTypeRepo.All
				.Where(t => t.plantInfo?.IsTree ?? false);
	}
}
