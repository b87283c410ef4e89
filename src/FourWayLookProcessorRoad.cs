/*
 * Feeds the injected road list to the four-way look processor and widens its occupancy test. A
 * tile also counts as occupied when it holds a building whose size is not 1.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short) 63, false)]
public class FourWayLookProcessorRoad : FourWayLookProcessor<RoadCC>
{
	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<RoadCC> roads;

	public override bool IsTileOccupied(Component source, int dx, int dy)
	{
		if (base.IsTileOccupied(source, dx, dy))
		{
			return true;
		}

		var tile = TileManager.Get(in source, dx, dy);
		if (tile != null)
		{
			foreach (var go in tile.stuffOnTile)
			{
				if (!go.HasMeta() || go.GetComponent<IBuilding>() == null || go.GetObjectType().baseInfo.Size == 1)
				{
					continue;
				}

				var pos = go.SafePosition();
				// Such a building counts if its rounded x matches the tile's x or its rounded z
				// matches the tile's y; e.g. tile (3,7) with a building at x 3.2 qualifies.
				if (Mathf.RoundToInt(pos.x) == tile.x || Mathf.RoundToInt(pos.z) == tile.y)
				{
					return true;
				}
			}
		}

		return false;
	}

	public override IEnumerable<RoadCC> GetCollection()
	{
		return roads;
	}
}
