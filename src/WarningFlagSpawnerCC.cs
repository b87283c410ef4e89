/*
 * Shows a warning flag over a target while the target reports a warning. Init copies dependencies,
 * joins the shared WarningFlagSpawnerList and registers Check with everySecondManager. Each Check
 * removes this component once the target is gone and otherwise switches the flag on or off. The
 * flag is created on first use, parented under this object and moved to the target's flag
 * position, and every switch fires WarningFlagSpawnedOrRemoved. OnDestroy destroys the flag and
 * leaves the list.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Transient)]
public class WarningFlagSpawnerCC : MonoBehaviour
{

	[NonSerialized]
	private GameObject flag;
	[NotNull] [Inject]
	private ObjectTypeRepo objectTypeRepo;

	[NotNull] [Inject]
	private SimpleObjectCreator simpleObjectCreator;

	[NotNull] [Inject]
	private WarningFlagSpawnerList warningFlagSpawnerList;

	[NotNull] [Inject]
	private SignalBus signalBus;

	private IWarningFlagTarget target;
	/// <summary>
	/// Whether the flag is currently shown; Check compares against it so signals fire only on
	/// changes.
	/// </summary>
	public bool active;

	public void Init([NotNull] InjectionFastPath injectionFastPath, [NotNull] IWarningFlagTarget _target) {
		objectTypeRepo = injectionFastPath.objectTypeRepo;
		simpleObjectCreator = injectionFastPath.simpleObjectCreator;
		signalBus = injectionFastPath.signalBus;
		warningFlagSpawnerList = injectionFastPath.warningFlagSpawnerList;

		warningFlagSpawnerList.Add(this);
		injectionFastPath.everySecondManager.Register(Check, gameObject, "WarningFlag");

		target = _target ?? throw new ArgumentNullException("_target");
	}

	private void OnDestroy() {
		if (flag != null) {
			Object.Destroy(flag);
		}

		warningFlagSpawnerList?.Remove(this);
	}

	private bool ShouldSpawnFlag() {
		// Needs the target present, the first element of its Warning() result true, and a flag
		// position other than the default value.
		return ExtGameObject.IsNotNull(target) &&
		       target.Warning().Item1 &&
		       target.WarningFlagPosition() != default;
	}

	private void Check() {
		if (this == null || ExtGameObject.IsNull(target)) {
			// Destroying the component runs OnDestroy, which also removes the flag and the list
			// entry.
			Destroy(this);
			return;
		}

		var shouldFlagExists = ShouldSpawnFlag();
		if (shouldFlagExists && !active) {
			SetActive(true);
		}
		else if (!shouldFlagExists && active) {
			SetActive(false);
		}
	}

	private void SetActive(bool _active) {
		active = _active;
		if (active) {
			if (flag == null) {
				flag = CreateFlag();
			}

			if (flag == null || flag.transform == null) {
				throw new NullReferenceException("flag.transform");
			}

			// Inverts the flag's current world scale and adds a small random amount per axis, e.g.
			// a lossyScale.x of 2 gives a localScale.x between 0.5 and 0.51.
			flag.transform.localScale = new Vector3(
				(1 / flag.transform.lossyScale.x) + (Random.value * 0.01f),
				(1 / flag.transform.lossyScale.y) + (Random.value * 0.01f),
				(1 / flag.transform.lossyScale.z) + (Random.value * 0.01f)
			);
			flag.SetActive(true);
			signalBus.Fire<Signal.WarningFlagSpawnedOrRemoved>();
		}
		else {
			// this can get called when flag isn't created yet.
			if (flag != null) {
				flag.SetActive(false);
				signalBus.Fire<Signal.WarningFlagSpawnedOrRemoved>();
			}
		}
	}

	[NotNull]
	private GameObject CreateFlag() {
		var type = objectTypeRepo.Get("WarningFlag");
		var createdFlag = simpleObjectCreator.Create(type, 0, 0, 0, 0);
		// The field is set here as well, because PlaceFlag reads flag before SetActive assigns the
		// returned value.
		flag = createdFlag;
		if (flag != null && this != null && this.transform != null) {
			// worldPositionStays false keeps the flag's local transform under this object;
			// PlaceFlag then sets its world position.
			ExtGameObjectComponents.NN(flag.transform, "?").SetParent(transform, worldPositionStays: false);
			ExtGameObjectComponents.NN(flag.GetComponent<MeshRenderer>(), "?").enabled = true;
			PlaceFlag();
		}

		return createdFlag;
	}

	private void PlaceFlag() {
		if (this == null || flag == null) {
			return;
		}

		var transformCc = flag.transform;
		if (transformCc == null) {
			return;
		}

		// Resets world rotation so the flag stands upright whatever the parent's rotation.
		transformCc.rotation = Quaternion.identity;
		if (ExtGameObject.IsNotNull(target)) {
			transformCc.position = target.WarningFlagPosition();
		}
	}

}
