/*
 * ZeppelinCC flies a zeppelin toward the target given to SetTarget. Each physics step it
 * accelerates toward the target, applies drag, pushes away from nearby zeppelins, and turns to
 * face its motion or the requested heading. Its decision logic comes from behaviorFunctions and is
 * registered with WelmeraThreadDispatcher on Start. On load it re-picks and reserves its carried
 * item, and it destroys itself if its depot cannot be restored. ZeppelinDepotInfo sets how many
 * zeppelins of which type a factory spawns.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[System.Serializable]
public class ZeppelinCC : CarryingThingCC<ZeppelinInfo>, IFinalizationCallbackReceiver
{
	[NotNull] public ZeppelinFactoryCC depot;

	/// <summary>
	/// The shared list that is checked each step for zeppelins to push away from.
	/// </summary>
	[Inject] [NotNull] private List<ZeppelinCC> zeppelins;

	[Inject] [NotNull] private ObjectDestroyer objectDestroyer;

	[Inject] [NotNull] private ZeppelinBehaviorFunctions behaviorFunctions;

	public GameObject inTransport;
	public GameObject carriedItem;

	[UnityEngine.SerializeField] private string _depot;

	[UnityEngine.SerializeField] private string _carriedItem;

	[UnityEngine.SerializeField] private string _inTransport;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		zeppelins = injectionFastPath.zeppelins;
		objectDestroyer = injectionFastPath.objectDestroyer;
		// Start registers behaviorFunctions.Logic, so a missing instance fails here instead.
		if (injectionFastPath.behaviorFunctions == null)
		{
			throw new NullReferenceException("injectionFastPath.behaviorFunctions");
		}

		behaviorFunctions = injectionFastPath.behaviorFunctions;
	}

	private float repulsionforce = 1;

	private Vector3 speed;

	private Vector3 target;

	public void OnFinalize()
	{
		var meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer != null) meshRenderer.enabled = true;
	}

	public void Start()
	{
		WelmeraThreadDispatcher.Register(behaviorFunctions.Logic(this));
	}

	private void FixedUpdate()
	{
		if (this == null) throw new NullReferenceException("this");
		var transformcached = this.transform;
		if (transformcached == null) throw new NullReferenceException("transform");
		// slow down when close to target, speed up when far away.
		var vectorToTarget = target - transformcached.position;
		// A squared distance above 9 means more than 3 units from the target.
		var fastZeppelin = vectorToTarget.sqrMagnitude > 9;
		// Normalized only beyond 1 unit, so the pull fades near the target. Example: at 0.5 units,
		// the force is 0.5*Acceleration, and after the division below it is 0.2*Acceleration.
		if (vectorToTarget.sqrMagnitude > 1) vectorToTarget = vectorToTarget.normalized;

		var newSpeed = vectorToTarget * type.Acceleration;

		if (!fastZeppelin) newSpeed /= 2.5f;

		// speed up!
		speed += newSpeed * Time.fixedDeltaTime;

		// slow down
		speed *= (1 - (type.Resistance * Time.fixedDeltaTime));

		foreach (var otherZeppelin in zeppelins)
		{
			// Zeppelins with a Dist2 below 0.25 push apart along their offset, harder the larger
			// that offset is.
			if (otherZeppelin != this && otherZeppelin.Dist2(this) < 0.25f)
			{
				var vector = this.SafePosition() - otherZeppelin.SafePosition();
				speed += repulsionforce * Time.fixedDeltaTime * vector;
			}
		}

		transformcached.position += Time.fixedDeltaTime * speed;

		if (fastZeppelin)
		{
			// vectorToTarget is normalized here, so its squared length is 1 and the turn rate
			// grows with speed and height.
			transformcached.rotation = Quaternion.Slerp(
				transformcached.rotation,
				Quaternion.LookRotation(speed, Vector3.up),
				Time.fixedDeltaTime * speed.magnitude * vectorToTarget.sqrMagnitude *
				transformcached.position.y * 0.75f
			);
		}
		else
		{
			// slow rotation to target rotation
			var targetRot = targetRotation.HasValue
				? Quaternion.Euler(0, targetRotation.Value, 0)
				: Quaternion.LookRotation(Vector3.right, Vector3.up);
			transformcached.rotation = Quaternion.Slerp(transformcached.rotation, targetRot, Time.fixedDeltaTime / 2);
		}


		// zero tilt!
		transformcached.rotation = Quaternion.Euler(0, transformcached.rotation.eulerAngles.y, 0);
	}

	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();
		SerializationUtil.MonoBehaviourToString(depot, ref _depot);
		SerializationUtil.GameObjectToString(inTransport, ref _inTransport);
		SerializationUtil.GameObjectToString(carriedItem, ref _carriedItem);
	}

	/// <summary>
	/// Failures restoring inTransport and carriedItem are logged, not thrown, so the rest of the
	/// load goes on.
	/// </summary>
	public override void OnDelayedDeserialize()
	{
		SerializationUtil.StringToMonoBehaviour(_depot, ref depot);
		try
		{
			if (!string.IsNullOrEmpty(_inTransport))
				SerializationUtil.StringToGameObject(_inTransport, ref inTransport);
		}
		catch (Exception e)
		{
			Debug.LogException(new Exception("Error deserializing _inTransport " + _inTransport, e));
		}

		try
		{
			if (!string.IsNullOrEmpty(_carriedItem))
			{
				SerializationUtil.StringToGameObject(_carriedItem, ref carriedItem);
				if (carriedItem == null) throw new NullReferenceException("carriedItem");
				// The carried item is picked up again from its tile and reserved, restoring its
				// carrying state.
				carriedItem.GetTile().NN("citile").ProcessPickup(carriedItem, null, true);
				this.Reserve(carriedItem);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(new Exception("Error deserializing _carriedItem " + _carriedItem, e));
		}

		// A zeppelin whose depot cannot be restored is destroyed.
		if (depot == null)
		{
			Debug.LogWarning("Destroying ghost zeppelin");
			if (this == null) throw new NullReferenceException("this");
			objectDestroyer.Destroy(gameObject);
		}
	}

	[CanBeNull] private float? targetRotation = null;

	/// <summary>
	/// Positions within 1 unit of the origin are logged but still accepted. The heading only takes
	/// effect within 3 units of the target.
	/// </summary>
	public void SetTarget(Vector3 safePosition, float? _targetRotation = null)
	{
		if (safePosition.magnitude < 1)
			Debug.LogException(new Exception($"Invalid position for zeppelin: {safePosition}."));
		targetRotation = _targetRotation;
		target = safePosition;
	}

	public Vector3 GetTarget()
	{
		return target;
	}
}

[DocumentationAttribute("A zeppelin factory - produces zeppelins when spawned.",
	DocumentationAttribute.EInfoType.Building)]
public class ZeppelinDepotInfo : BuildingInfo
{
	public override Type InstantiationType => typeof(ZeppelinFactoryCC);

	[DocumentationAttribute("Number of zeppelins to spawn.", DocumentationAttribute.EInfoType.Unspecified)]
	public int ZeppelinCount = 3;

	[DocumentationAttribute("Type of zeppelin to spawn.", DocumentationAttribute.EInfoType.Unspecified)]
	public string ZeppelinType = "ZeppelinUnit";
}
