/*
 * Conveyor-belt version of the two-way look, using the injected belt list and comparing yaws. A
 * back neighbour that is not a distributor counts only when its yaw is within 1° of the source's.
 * A front neighbour with a different yaw turns straight variant 2 into corner 4, and 3 into 5.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[NotAffectedByConstructionJob]
[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short) 63, false)]
public class TwoWayLookProcessorCB : TwoWayLookProcessor<ConveyorBeltCC>
{
	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<ConveyorBeltCC> ocs;

	public override IEnumerable<ConveyorBeltCC> GetCollection()
	{
		return ocs;
	}

	public override Look GetLook(Component source)
	{
		if (source == null)
			throw new ArgumentNullException(nameof(source));
		var tr = source.transform;
		if (tr == null)
			throw new ArgumentNullException("transform");
		var forward = tr.rotation * Vector3.forward;
		var ocF = IsTileOccupied(source, Mathf.RoundToInt(forward.x), Mathf.RoundToInt(forward.z));
		var ocB = IsTileOccupied(source, Mathf.RoundToInt(-forward.x), Mathf.RoundToInt(-forward.z));

		if (ocB)
		{
			var c = GetComponentAt(source, Mathf.RoundToInt(-forward.x), Mathf.RoundToInt(-forward.z));
			// Distributors behind always count, whatever their facing.
			if (c != null && !c.GetComponentNotNull<ConveyorBeltCC>().type.IsDistributor)
			{
				// Only count belts that are not distributors if they are on-axis.
				if (c != null && c.transform != null && source.transform != null && Mathf.Abs(c.transform.rotation.eulerAngles.y - source.transform.eulerAngles.y) < 1f)
				{
					// On-axis :)
				}
				else
				{
					// A misaligned non-distributor behind is treated as empty, giving variant 0 or
					// 2.
					ocB = false;
				}
			}
		}

		int var;
		if (!ocF && !ocB)
		{
			// No neighbors
			var = 0;
		}
		else if (!ocF && ocB)
		{
			// Behind neighbor
			var = 1;
		}
		else if (ocF && !ocB)
		{
			// Front neighbor - check angle to see if it's a corner.

			var c = GetComponentAt(source, Mathf.RoundToInt(forward.x), Mathf.RoundToInt(forward.z));

			// The raw Euler yaws are compared: belts at 90 and 90.5 match, while 90 and 180 make a
			// corner.
			if (c != null && c.transform != null && source.transform != null && Mathf.Abs(c.transform.rotation.eulerAngles.y - source.transform.eulerAngles.y) < 1f)
			{
				var = 2;
			}
			else
			{
				// Corner
				var = 4;
			}
		}
		else
		{
			// Both sides are occupied; the front belt's yaw alone decides between straight 3 and
			// corner 5.
			var c = GetComponentAt(source, Mathf.RoundToInt(forward.x), Mathf.RoundToInt(forward.z));

			if (c != null && c.transform != null && source.transform != null && Mathf.Abs(c.transform.rotation.eulerAngles.y - source.transform.eulerAngles.y) < 1f)
			{
				var = 3;
			}
			else
			{
				// Both neighbors, but the front one is different, so there must be a corner.
				var = 5;
			}
		}

		return new Look
		{
			var = var
		};
	}
}
