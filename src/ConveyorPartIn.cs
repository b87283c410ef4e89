/*
 * Handles the entry half of a conveyor belt, from the midpoint with the feeding belt up to this
 * belt's centre. Load takes an item from the previous belt, reserves it and the sub-tile for this
 * belt, and restarts progress at 0. Base transport then moves the item until progress reaches 0.5.
 * DoTransport then tries the belt's out parts and hands the item over through ExecuteTransition,
 * which loads the out part, reserves the next belt and releases this one.
 */
using System;
using System.Linq;

using JetBrains.Annotations;
using UnityEngine;

public class ConveyorPartIn : AbstractConveyorPart {

	private ConveyorBeltCC from;
	public ConveyorBeltCC previousBelt;

	public ConveyorPartIn([NotNull]ConveyorBeltCC previousBelt) {
		this.previousBelt = previousBelt;
	}
	
	public override bool Rotate() {
		return true;
	}

	public override Vector3 StartPoint(ConveyorBeltCC cc)
	{
		if (cc == null || from == null || from.transform == null || cc.transform == null) return new Vector3();
		// The start lies halfway between the feeding belt and this one, raised by the entry height
		// plus the extra item height; for belts at x=0 and x=1 it sits at x=0.5.
		return (from.transform.position + cc.transform.position) / 2 + (cc.type.HeightIn + cc.objectType.baseInfo.AddHeightForItems) * Vector3.up;
	}

	public override float EndProgress() {
		return .5f;
	}

	public override Vector3 GetDirection(ConveyorBeltCC cc) {
		if (cc == null || from == null || cc.transform == null || from.transform == null) return Vector3.forward;
		var offset = (cc.type.HeightOut - cc.type.HeightIn) * Vector3.up;
		return cc.transform.position - from.transform.position + offset;
	}

	public override void DoTransport(ConveyorBeltCC cc) {
		base.DoTransport(cc);
		// Items that cc.ReservingInserterWants reports stay at the centre instead of moving on.
		if (objectOnBelt != null && transportProgress >= EndProgress() && !cc.ReservingInserterWants(objectOnBelt))
		{
			TryTransitionFromInToOut(cc);
		}
	}

	private void TryTransitionFromInToOut([NotNull]ConveyorBeltCC cc) {
		// ToList iterates over a copy because ExecuteTransition reorders cc.outs.
		foreach (var partout in cc.outs.ToList()) {
			if (objectOnBelt != null && partout.objectOnBelt == null)
			{
                // An out part is skipped when its next belt is missing or reserved, or when
                // CanMove fails.
                if (partout.nextBelt == null || partout.nextBelt.reserved || cc.ReservingInserterWants(objectOnBelt) || !partout.CanMove(cc)) continue;
                // With several exits, an item that has a job with a first segment only leaves
                // through an exit whose next belt's tile connects to that segment's target; a
                // single exit takes the first free out part.
                if(cc.outs.Count > 1)
                {
                    var job = cc.logisticsJobManager.GetJobForItem(objectOnBelt);
                    if(job != null && job.FirstSegment != null)
                    {
                        var tile = partout.nextBelt.GetTile();
                        var target = cc.logisticsJobManager.logisticsConveyorConnectionFinder.ConnectedLogisticsClients(tile);
                        if(!target.Contains(job.FirstSegment.to)) continue; 
                        // If there is a job for the item and the target of the jobsegment is this one, we'll allow this connection..
                        ExecuteTransition(cc, partout);
                        break;
                    }
                    // No jobsegment means there is something weird happening, let's default to allowing connection in that case.
                    ExecuteTransition(cc, partout);
                    break;
                } else {
                  ExecuteTransition(cc, partout);
				  break;
                }
			}
		}
	}

	private void ExecuteTransition([NotNull]ConveyorBeltCC cc, [NotNull]ConveyorPartOut partout) {
		if (cc == null) throw new ArgumentNullException(nameof(cc));
		if (partout == null) throw new ArgumentNullException(nameof(partout));
		// Each stage wraps failures with a Part label, so the exception shows which stage failed.
		try
		{
			if (objectOnBelt == null)
			{
				Debug.LogException(new Exception("Null object on belt."));
				return;
			}

			if (objectRegisteredToTile)
			{
				var tile = objectOnBelt.GetTile();
				tile?.Unregister(objectOnBelt);
				objectRegisteredToTile = false;
			}
		} catch(Exception e)
        {
			throw new Exception("Part 1: ", e);
        }
		try
        {
			if(cc.outs == null)
            {
				throw new NullReferenceException("cc.outs");
            }
			// Moving the used out part to the end of the list rotates the exits, so the next item
			// tries the others first.
			cc.outs.Remove(partout);
			cc.outs.Add(partout);
			partout.Load(cc, objectOnBelt);
		} catch(Exception e)
        {
			throw new Exception("Part 2: ", e);
        }

		// The next belt is marked reserved while the item heads toward it, and this belt's
		// reservation is cleared now that its in part is empty.
		try
		{
			if (partout.nextBelt == null) throw new NullReferenceException("partout.nextBelt");
			partout.nextBelt.reserved = true;
			objectOnBelt = null;
			cc.reserved = false;
		} catch(Exception e)
        {
			throw new Exception("Part 3: ", e);
        }
	}

	public void Load([NotNull]ConveyorBeltCC fromcc, [NotNull]ConveyorBeltCC cc, [NotNull]GameObject loadGo) {
		if (fromcc == null) throw new ArgumentNullException(nameof(fromcc));
		if (cc == null) throw new ArgumentNullException(nameof(cc));
		if (loadGo == null) throw new ArgumentNullException(nameof(loadGo));

		// TileManager.Get may return null, and then no pickup is processed.
		TileManager.Get(loadGo)?.ProcessPickup(loadGo, null, true);

		from = fromcc;
		objectOnBelt = loadGo;

		// This frees the hand-off reservation that the previous belt's out part placed, before
		// this belt reserves the item and its sub-tile.
		if (objectOnBelt.ReservedBy() == ReservedResources.OnlyForConveyorsAndInserters)
		{
			ExtGameObjectReservation.Free(ReservedResources.OnlyForConveyorsAndInserters, objectOnBelt);
		}

		ExtGameObjectReservation.Reserve(cc, objectOnBelt);
		ExtGameObjectReservation.ReserveSafe(cc, cc.SubTile);

		objectRegisteredToTile = false;
		transportProgress = 0;
		UpdateTargetRot(cc);
	}
}
