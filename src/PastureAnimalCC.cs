/*
 * Controls an animal kept in a pasture zone, timing how often it can drop its yield object.
 * YieldAnimal creates that object on a free tile near the animal, hands it to the actor's CarryCC
 * and returns a transport task to the output tile. The pasture reference is saved as a string in
 * _pasture and rebuilt from it in OnDelayedDeserialize, and both assigning a pasture and loading
 * restart the yield timer.
 */
using System;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class PastureAnimalCC : WorldObjectController<PastureAnimalInfo>
{

	[CanBeNull] public PastureZoneCC pasture;

	[NotNull] [Inject] public TileEnumerator tileEnumerator;
	[NotNull] [Inject] public ObjectFactory objectFactory;
	[NotNull] [Inject] public ZoneManager zoneManager;
	[NotNull] [Inject] public ObjectTypeRepo objectTypeRepo;
	[NotNull] [Inject] public TransportJobFactory transportJobFactory;

	public float lastTimeYielded;

	/// <summary>
	/// Copies dependencies from the fast path in place of container injection; only
	/// transportJobFactory is checked for null here.
	/// </summary>
	public override void InjectFrom(InjectionFastPath injectionFastPath) {
				tileEnumerator = injectionFastPath.tileEnumerator;
				objectFactory = injectionFastPath.objectFactory;
				zoneManager = injectionFastPath.zoneManager;
				objectTypeRepo = injectionFastPath.objectTypeRepo;
				transportJobFactory =
					injectionFastPath.transportJobFactory ??
					throw new NullReferenceException("injectionFastPath.transportJobFactory");
	}

	/// <summary>
	/// True once a pasture is set and more than YieldInterval seconds have passed, e.g. last yield
	/// at 10 with interval 100 becomes true after time 110.
	/// </summary>
	public bool CanBeYielded => pasture != null && lastTimeYielded + type.YieldInterval < Time.time;
	/// <summary>
	/// Fraction of the interval elapsed, clamped to 0..1, e.g. 50 of 100 seconds gives 0.5.
	/// </summary>
	public float YieldProgress => Mathf.Clamp01((Time.time - lastTimeYielded) / type.YieldInterval);

	public void SetPasture([CanBeNull] PastureZoneCC __pasture) {
		pasture = __pasture;
		lastTimeYielded = Time.time;
	}

	[CanBeNull]
	public Task YieldAnimal([NotNull] ActorCC actor, [NotNull] Tile outputPlace) {
		if (this == null) {
			throw new NullReferenceException("this");
		}

		if (gameObject == null) {
			throw new NullReferenceException("gameObject");
		}

		if (actor == null) {
			throw new ArgumentNullException("actor");
		}

		// The timer restarts even when no Yield is configured and null is returned.
		lastTimeYielded = Time.time;

		if (!string.IsNullOrEmpty(type.Yield)) {
			var item = objectTypeRepo.Get(type.Yield);
			var ejectTile = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(
				gameObject, 30
			);

			var itemGo = objectFactory.Create(item, ejectTile);

			var carryCc = actor.GetComponent<CarryCC>();
			if (carryCc == null) {
				throw new ArgumentNullException("carryCc");
			}

			carryCc.Pickup(itemGo);

			// The returned task carries the item the actor already holds to outputPlace.
			var yieldTask = transportJobFactory.Create(actor, itemGo, outputPlace, null);

			return yieldTask;
		}

		return null;
	}

	public override void OnBeforeSerialize() {
		base.OnBeforeSerialize();

		// A pasture with no tiles is saved as null, so it is not restored on load.
		if (pasture != null && pasture.tiles.Any()) {
			SerializationUtil.ZoneToString(pasture, ref _pasture);
		}
		else {
			_pasture = null;
		}
	}

	public override void OnDelayedDeserialize() {
		base.OnDelayedDeserialize();

		if (!string.IsNullOrEmpty(_pasture)) {
			try {
				// A zone string that fails to parse leaves the animal without a pasture and logs a
				// warning rather than aborting the load.
				zoneManager.StringToZone(_pasture, out pasture);
			}
			catch (Exception e) {
				pasture = null;
				Debug.LogWarning($"Zone could not be deserialized {_pasture}: {e}");
			}
		}

		// Yield timing is not persisted, so every loaded animal starts a fresh interval.
		lastTimeYielded = Time.time;
	}

	[SerializeField] private string _pasture;

}
