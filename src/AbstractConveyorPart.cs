/*
 * Moves one object along a conveyor belt tile and tracks how far it has travelled. Each frame,
 * DoTransport adds the belt type's speed to the progress value. It then places the object at
 * StartPoint plus direction times progress, until EndProgress is reached. Subclasses supply that
 * geometry through StartPoint, EndProgress and Rotate. UpdateTargetRot records the object's
 * current rotation and progress as the start of a turn, and DoTransport then blends the rotation
 * toward the target.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public abstract class AbstractConveyorPart {

	[CanBeNull] public GameObject objectOnBelt;
	private Quaternion startRot;
	private Quaternion targetRot;
	public bool objectRegisteredToTile;

	private float startProgress;
	public float transportProgress;
	public bool movedLastFrame;

	public abstract Vector3 StartPoint([CanBeNull] ConveyorBeltCC cc);
	public abstract float EndProgress();
	public abstract bool Rotate();

	public virtual Vector3 GetDirection ([CanBeNull] ConveyorBeltCC cc) {
		// Turns the belt type's local direction into world space using the belt's rotation. A
		// missing belt or transform yields zero.
		return cc == null || cc.transform == null ? Vector3.zero : cc.transform.rotation*cc.type.Direction;
	}

	public virtual Vector3 GetRotationDirection ([CanBeNull] ConveyorBeltCC cc) {
		return cc == null || cc.transform == null ? Vector3.zero : cc.transform.rotation*cc.type.Direction;
	}

	[Pure]
	public virtual bool CanMove([NotNull] ConveyorBeltCC cc) {
		return true;
	}

	public virtual void DoTransport([NotNull] ConveyorBeltCC cc) {
		if (this != null && objectOnBelt != null && CanMove(cc)) {
			// This is set to true whenever CanMove passes, even when progress has already reached
			// EndProgress.
			movedLastFrame = true;
			var objectTransform = objectOnBelt.transform;
			if (objectTransform == null) {
				throw new NullReferenceException("objectTransform");
			}

			if (transportProgress < EndProgress() && cc != null && cc.transform != null) {
				if (Rotate()) {
					// A default quaternion has all components zero, which means UpdateTargetRot
					// has not run yet, so no rotation is applied.
					if (startRot != default(Quaternion)) {
						if (Mathf.Abs(startRot.x) > 0.01f || Mathf.Abs(startRot.y) > 0.01f || Mathf.Abs(startRot.z) > 0.01f || Mathf.Abs(startRot.w) > 0.01f) {
							// The turn finishes after half a unit of progress. For example, 0.25
							// progress since the start gives a factor of 0.5 squared, which is
							// 0.25. At 0.5 the factor is 1, and Lerp clamps anything beyond that.
							var transprog = (transportProgress - startProgress) * 2;
							objectTransform.rotation = Quaternion.Lerp(startRot, targetRot, transprog*transprog);
						}
					}
				}

				// Scaling by deltaTime keeps progress independent of frame rate. At a Speed of
				// 1/3, progress grows by one unit every three seconds.
				transportProgress += Time.deltaTime*cc.type.Speed;
				objectTransform.position = StartPoint(cc) + GetDirection(cc)*transportProgress;
			}
		} else {
			movedLastFrame = false;
		}
	}

	protected void UpdateTargetRot([NotNull] ConveyorBeltCC cc) {
		var objectHeightDiff = cc.type.HeightDiff*Vector3.up;
		var rotationDirection = GetRotationDirection(cc);

		if (objectOnBelt == null) {
			throw new NullReferenceException("objectOnBelt");
		}
		if (objectOnBelt.transform == null) {
			throw new NullReferenceException("objectOnBelt.transform");
		}

		if (objectOnBelt != null) {
			startRot = objectOnBelt.transform.rotation;
			startProgress = transportProgress;
			if (rotationDirection.sqrMagnitude > 0.01f) {
				// Adding the belt's height difference tilts the facing up or down along a slope.
				// For example, direction (0,0,1) with HeightDiff 0.5 looks toward (0,0.5,1).
				var newTargetRot = Quaternion.LookRotation(rotationDirection + objectHeightDiff, Vector3.up);

				if (objectOnBelt == null) {
					throw new NullReferenceException("objectOnBelt");
				}
				if (objectOnBelt.transform == null) {
					throw new NullReferenceException("objectOnBelt.transform");
				}

				targetRot = newTargetRot;
			} else {
				// A near-zero direction would give a degenerate LookRotation, so the object keeps
				// its current rotation instead.
				targetRot = startRot;
			}
		}
	}

}
