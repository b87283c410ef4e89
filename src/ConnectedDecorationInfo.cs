/*
 * Makes connected decoration buildings instantiate as ConnectedDecorationCC and supplies their
 * look processor.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/**
 * Contains all (safed) information about a decoration object. Uses InstantiationType property to tell
 * the sub-system which class to instantiate.
 **/

[DocumentationAttribute("Connected decoration (walls, hedges etc.).",
	DocumentationAttribute.EInfoType.Building)]
public class ConnectedDecorationInfo : BuildingInfo
{
	public override Type InstantiationType => typeof(ConnectedDecorationCC);
}

[Bind(Bind.From.New, Bind.As.Single)]
public class FourWayLookProcessorConnectedDecoration : FourWayLookProcessor<ConnectedDecorationCC>
{
	/// <summary>
	/// All connected decorations; the base class searches these for a piece on the neighboring
	/// tile.
	/// </summary>
	[Inject, NotNull, ItemNotNull] private List<ConnectedDecorationCC> roads;

	/// <summary>
	/// A tile also counts as occupied when it holds a building of size other than 1 lined up with
	/// it, so pieces join larger buildings.
	/// </summary>
	public override bool IsTileOccupied(Component source, int dx, int dy)
	{
		if(base.IsTileOccupied(source, dx, dy)) return true;
		
		var t = TileManager.Get(source, dx, dy);
		if (t != null)
		{
			foreach (var s in t.stuffOnTile)
			{
				if (s.GetComponent<IBuilding>() != null && s.GetObjectType().baseInfo.Size != 1)
				{
					var p = s.SafePosition();
					// Aligned means the rounded position shares the tile's x, or its z equals the
					// tile's y, so one matching axis is enough.
					if (Mathf.RoundToInt(p.x) == t.x || Mathf.RoundToInt(p.z) == t.y)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	public override IEnumerable<ConnectedDecorationCC> GetCollection()
	{
		return roads;
	}
}
