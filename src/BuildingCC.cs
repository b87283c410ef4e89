/*
 * Base controller for placed buildings. Injection takes the object destroyer and the signal bus.
 * It adds a warning-flag spawner when the building implements IWarningFlagTarget, then fires
 * BuildingPlaced so nearby roads can refresh. Init copies the faction from the object's meta and
 * turns the type's settler interaction spots into Seats, whose local offsets are converted to
 * world space to place transforms. BeginDeconstruction hands a coroutine to the dispatcher; it
 * sinks the building, puffs smoke and finally destroys it through the object destroyer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[AttributeUsage(AttributeTargets.Class)]
internal sealed class NotAffectedByConstructionJob : System.Attribute { }

/// <summary>
/// Building controller component.
/// </summary>
public class BuildingCC<T> : WorldObjectController<T>, IBuilding where T : BuildingInfo
{
	/// <summary>
	/// Holds one interaction spot taken from SettlerInteractionSpots in Init; its position and
	/// rotation are local to the building.
	/// </summary>
	public class Seat
	{
		public PositionAndRotation posrot;
	}

	[NotNull]
	[Inject]
	protected ObjectDestroyer objectDestroyer;

	/// <summary>
	/// Indexed by seat number in the interaction methods; a null seat from SafeGetByIndex yields
	/// zero vectors, so the building's own pivot and rotation are used.
	/// </summary>
	[NotNull]
	public readonly List<Seat> Seats = new List<Seat>();

	[Inject]
	[NotNull]
	protected SignalBus signalBus;

	/// <summary>
	/// Used both as the sink rate and as the progress rate, so the loop ends when progress reaches
	/// 2: about 4 seconds and a 2-unit drop along local y.
	/// </summary>
	private const float deconstructSpeed = 0.5f;

	public Faction faction = Faction.Neutral;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		objectDestroyer = injectionFastPath.objectDestroyer;
		signalBus = injectionFastPath.signalBus;
		// Only buildings implementing IWarningFlagTarget get a WarningFlagSpawnerCC.
		if (this is IWarningFlagTarget target)
		{
			gameObject.AddComponentNotNull<WarningFlagSpawnerCC>().Init(injectionFastPath, target);
		}

		// Fired once the dependencies are assigned; RoadCC listens for it and rebuilds any road
		// model within range one frame later.
		signalBus.Fire(new Signal.BuildingPlaced(transform.position));
	}

	/// <summary>
	/// Is object able to be finally deconstructed
	/// </summary>
	/// <returns>object to deconstruct</returns>
	public virtual GameObject DeconstuctableObject()
	{
		// Unity's overloaded == makes a destroyed component equal null, so this returns null
		// instead of touching gameObject.
		return this != null ? gameObject : null;
	}

	public void SetFaction(Faction _faction)
	{
		this.faction = _faction;
	}

	/// <summary>
	/// Initiates the self deconstruction coroutine.
	/// </summary>
	public void BeginDeconstruction()
	{
		// Returns at once; sinking and destruction happen over later frames.
		WelmeraThreadDispatcher.Register(DestructionProcess());
	}


	/// <summary>
	/// Self deconstruction coroutine.
	/// </summary>
	[NotNull]
	IEnumerator DestructionProcess()
	{
		// Waits one frame first; if the building was destroyed meanwhile the coroutine ends with
		// no sound or smoke.
		yield return null;

		if (this == null)
		{
			yield break;
		}

		if (this == null)
			throw new NullReferenceException("this");
		if (gameObject == null)
			throw new NullReferenceException(nameof(gameObject));


		signalBus.Fire(new Signal.SoundEvent("Deconstruct", gameObject));

		float progress = 0;

		// At 60 fps each frame adds about 0.0083, so the loop runs roughly 240 frames.
		while (progress < 2)
		{
			// Leaves quietly if the object dies mid-way, which also skips the final Destroy.
			if (this == null || transform == null)
			{
				yield break;
			}

			if (this == null)
				throw new NullReferenceException("this");
			if (transform == null)
				throw new NullReferenceException(nameof(transform));

			progress += Time.deltaTime * deconstructSpeed;

			transform.Translate(0, -Time.deltaTime * deconstructSpeed, 0);

			// The smoke chance per frame grows with Size squared. Size 1 at 60 fps gives 2/60 ≈
			// 0.033, about two clouds a second. Size 2 gives 8/60 ≈ 0.133. Values above 1 just
			// mean smoke every frame.
			var behindNumber = objectType.baseInfo.Size * objectType.baseInfo.Size * 2 * Time.deltaTime;

			if (UnityEngine.Random.value < behindNumber)
			{
				// A random point 0.5 above the pivot, offset along world forward and right by up
				// to ±0.4·Size each, so smoke stays in a square of side 0.8·Size.
				var position = this.transform.position + Vector3.up * 0.5f + objectType.baseInfo
					.Size * (0.4f - 0.8f * UnityEngine.Random.value) * Vector3.forward + objectType.baseInfo
					.Size * (0.4f - 0.8f * UnityEngine.Random.value) * Vector3.right;


				signalBus.Fire(new Signal.SmokeCloudEvent(position, 0f, "SmokeCloud"));
			}

			yield return null;
		}

		if (this != null && gameObject != null)
		{
			objectDestroyer.Destroy(gameObject, true);
		}
	}

	public bool BeingBuilt()
	{
		// A building counts as under construction only while it carries a ConstructionJobCC
		// component.
		return GetComponent<ConstructionJobCC>() != null;
	}

	[NotNull]
	public ObjectType GetObjectType()
	{
		return objectType;
	}

	private Vector3 GetInteractionSpotLocal(int i = 0)
	{
		var seat = Seats.SafeGetByIndex(i);
		return seat == null ? Vector3.zero : seat.posrot.position;
	}

	private Vector3 GetInteractionRotationLocal(int i = 0)
	{
		var seat = Seats.SafeGetByIndex(i);
		return seat == null ? Vector3.zero : seat.posrot.rotation;
	}

	public Vector3 GetInteractionSpotGlobal(int i = 0)
	{
		// Rotates the local offset and adds the position. For example, seat (1,0,0) on a building
		// at (5,0,5) with yaw 90 lands at (5,0,4).
		return this.SafeRotation() * GetInteractionSpotLocal(i) + this.SafePosition();
	}

	public Vector3 GetInteractionRotationGlobal(int i = 0)
	{
		// Combined by adding Euler angles per axis, so seat yaw 90 on a building at yaw 180 gives
		// 270.
		return GetInteractionRotationLocal(i) + this.SafeRotation().eulerAngles;
	}

	public Vector3 GetInteractionSpotGlobal([NotNull] Seat s)
	{
		return this.SafeRotation() * s.posrot.position + this.SafePosition();
	}

	public Vector3 GetInteractionRotationGlobal([NotNull] Seat s)
	{
		return s.posrot.rotation + this.SafeRotation().eulerAngles;
	}

	/// <summary>
	/// A null transform is ignored. An unknown seat number puts the transform at the building's
	/// pivot with the building's rotation.
	/// </summary>
	public void PlaceOnSeat([CanBeNull] Transform _transform, int seatNum)
	{
		if (_transform != null)
		{
			var newPosition = GetInteractionSpotGlobal(seatNum);
			var newRotation = Quaternion.Euler(GetInteractionRotationGlobal(seatNum));
			_transform.SetPositionAndRotation(newPosition, newRotation);
		}
	}

	public override void Init(T _type, ObjectType _objectType)
	{
		base.Init(_type, _objectType);

		// Overwrites any faction set earlier through SetFaction.
		var meta = gameObject.Meta();
		faction = meta.faction;

		// A missing spot array leaves Seats unchanged; otherwise the spots are appended in array
		// order.
		if (type.SettlerInteractionSpots != null)
		{
			Seats.AddRange(type.SettlerInteractionSpots.Select(i => new Seat() {posrot = i}));
		}
	}

	/// <summary>
	/// The default returns false with an empty message; subclasses override it to raise a warning.
	/// </summary>
	public virtual (bool, string) Warning()
	{
		return (false, "");
	}

	public override Vector3 WarningFlagPosition()
	{
		if (this == null || transform == null || type == null)
		{
			return Vector3.zero;
		}

		// The type's flag offset is rotated with the building, so the default (-1.5,0,-1.5) stays
		// at the same corner relative to its facing.
		return transform.position + transform.rotation * type.WarningFlagPosition;
	}
}
