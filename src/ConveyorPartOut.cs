/*
 * Handles the exit half of a conveyor belt, from its centre to where the next belt takes over. An
 * in part loads an item here at progress 0.5, and base transport carries it to 1. DoTransport then
 * passes the item to the first empty in part of nextBelt, replacing this belt's reservation with a
 * hand-off one. CanMove tells the in part whether this exit can take an item now.
 */
using System;
using System.Linq;

using JetBrains.Annotations;

using UnityEngine;

public class ConveyorPartOut : AbstractConveyorPart {

	[CanBeNull]
	public ConveyorBeltCC nextBelt;

	public override bool Rotate() {
		return false;
	}

	public override Vector3 GetDirection(ConveyorBeltCC cc) {
		if (cc == null || nextBelt == null || nextBelt.transform == null || cc.transform == null) return new Vector3();
		var offset = (cc.type.HeightOut - cc.type.HeightIn) * Vector3.up;
		return nextBelt.transform.position - cc.transform.position + offset;
	}

	public override Vector3 StartPoint(ConveyorBeltCC cc) {
		if (cc == null || cc.transform == null) return new Vector3();
		var height = (cc.type.HeightIn + cc.type.HeightOut) / 2 + cc.objectType.baseInfo.AddHeightForItems;
		// The start sits at mid height, half the direction vector back from the centre; with the
		// next belt one unit along +x, it lies 0.5 units along -x.
		return cc.transform.position + height * Vector3.up - GetDirection(cc) / 2;
	}

	public ConveyorPartOut([NotNull]ConveyorBeltCC conveyorBeltCc) {
		nextBelt = conveyorBeltCc;
	}

	public override Vector3 GetRotationDirection(ConveyorBeltCC cc) {
		// Items are turned toward where the next belt sends them, taken from its first exit; the
		// result is zero when the next belt has no exits.
		return nextBelt != null && nextBelt.outs.Any() ? nextBelt.outs.First().GetDirection(nextBelt) : Vector3.zero;
	}

	[Pure]
	public bool CouldMoveAnItemToNextBelt() {
		// Every in part of the next belt must be empty, and its sub-tile must be free or held by a
		// conveyor belt.
		return nextBelt != null
		       && nextBelt.ins.All(p => p.objectOnBelt == null)
		       && (nextBelt.SubTile.Available() || nextBelt.SubTile.ReservedBy() is ConveyorBeltCC);
	}

	[Pure]
	public override bool CanMove(ConveyorBeltCC cc) {
		bool couldMove = CouldMoveAnItemToNextBelt();

		// A next belt counts as free only if each of its exits is empty or moved last frame, so
		// items do not pile onto a jammed chain; a next belt with no exits passes.
		bool hasAnyFree = nextBelt != null && nextBelt.outs.All(NotStuck);
		if(nextBelt != null && couldMove && hasAnyFree) {
			// Belts that register items to their tile also need that tile free of items, and a
			// missing tile blocks the move.
			if(nextBelt.type.CanRegisterToTile) {
				Tile tile = nextBelt.GetTile();
				if (tile is null) return false;
				return tile.FreeOfItems();
			} else return true;
		} else return false;
	}

	[Pure]
	private bool NotStuck([NotNull]ConveyorPartOut o) {
		return o.objectOnBelt == null || o.movedLastFrame;
	}

	public override float EndProgress() {
		return 1f;
	}

	public override void DoTransport(ConveyorBeltCC cc) {
		base.DoTransport(cc);
		// Items listed in cc.hold wait at the end of the belt.
		if (transportProgress >= EndProgress() && objectOnBelt != null && nextBelt != null && !cc.hold.Contains(objectOnBelt))
			foreach (var partin in nextBelt.ins)
				if (partin.objectOnBelt == null) {
					ProcessEndOfBelt(cc, partin);
					break;
				}
	}

	private void ProcessEndOfBelt([NotNull]ConveyorBeltCC cc, [NotNull]ConveyorPartIn partin) {
		if (objectOnBelt == null) throw new NullReferenceException(nameof(objectOnBelt));
		// The belt's hold on the item and sub-tile is replaced by the hand-off reservation, which
		// the next in part's Load frees.
		ExtGameObjectReservation.Free(cc, objectOnBelt, cc.SubTile);
		ExtGameObjectReservation.Reserve(ReservedResources.OnlyForConveyorsAndInserters, objectOnBelt);

		if (objectOnBelt == null) throw new NullReferenceException(nameof(objectOnBelt));

		cc.tile.Unregister(objectOnBelt);

		if (nextBelt == null) throw new NullReferenceException(nameof(nextBelt));
		if (objectOnBelt == null) throw new NullReferenceException(nameof(objectOnBelt));
		partin.Load(cc, nextBelt, objectOnBelt);
		objectOnBelt = null;
	}

	public void Load([NotNull]ConveyorBeltCC cc, [NotNull]GameObject gameObject) {
		if (!gameObject) throw new ArgumentNullException(nameof(gameObject));

		objectOnBelt = gameObject;
		// Progress resumes at 0.5, the centre where the in part stopped.
		transportProgress = 0.5f;
		UpdateTargetRot(cc);
	}
}
