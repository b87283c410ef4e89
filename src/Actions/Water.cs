using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{

	/// <summary>
	/// Adds water to a farmland tile with no success roll. The water object is reserved with the
	/// tile and destroyed by the action marked last.
	/// </summary>
	[System.Serializable]
	public class Water : AbstractAction, ISerializationCallbackReceiver
	{
		[Inject] [NotNull] private ObjectDestroyer objectDestroyer = default;
		[Inject] [NotNull] private SignalBus signalBus = default;

		[NotNull] public FarmLandCC farmLand;
		[NotNull] public GameObject water;
		/// <summary>
		/// Only an action with last set destroys the water object, so several Water actions can
		/// share one.
		/// </summary>
		public bool last=false;

		[SerializeField] private string _tile;
		[SerializeField] private string _water;


		public override float Duration => 4f;
        public override string Animation => "Work";

		public override Vector3 GizmoPosition => farmLand ? (Vector3) farmLand.GetTile() : Vector3.zero;

		//---------------------

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{
			objectDestroyer = injectionFastPath.objectDestroyer;
			signalBus = injectionFastPath.signalBus;
		}

		[NotNull]
		public Water Init([NotNull] FarmLandCC __tile, [NotNull] GameObject __water, bool _last)
		{
			if (!__tile) throw new ArgumentNullException(nameof(__tile));
			this.farmLand = __tile;
			if (!__water) throw new ArgumentNullException(nameof(__water));
			this.water = __water;
			this.last=_last;
			return this;
		}

		public override void RequestResources(List<System.Object> Resources)
		{
			Resources.Add(farmLand);

			// A water object that is already destroyed is not reserved.
			if(water!=null)
			{
				Resources.Add(water);
			}
		}

		//---------------------

		public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
		{
			//kill the water doll
			if(water!=null&&last)
			{
				// Runs before the farmland check, so the water goes even when the farmland is
				// already gone.
				objectDestroyer.Destroy(water, true);
			}


			//water the tile
			if(farmLand == null)
			{
			 	yield break;
			}

			if(actor==null)
			{
				throw new NullReferenceException(nameof(actor));
			}

            signalBus.Fire(new Signal.SmokeCloudEvent(farmLand.GetTile(), 0.0f, "WaterCloud"));

			// A fixed 1 per action, whatever the success or crit chance.
			farmLand.AddWater(1f);

            signalBus.Fire(new Signal.WorkSoundEvent("Till", actor.gameObject));

            yield break;
		}

		public void OnBeforeSerialize()
		{
			// Both references are stored as strings. On load the water is resolved before the
			// farmland.
			this.farmLand.MonoBehaviourToString(ref this._tile);
			this.water.GameObjectToString(ref this._water);
		}
		public override void OnDelayedDeserialize()
		{
			this._water.StringToGameObject(ref this.water);
			this._tile.StringToMonoBehaviour(ref this.farmLand);
		}
	}
}
