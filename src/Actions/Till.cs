using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{

	/// <summary>
	/// Turns a tile inside a farm zone into farmland after a success roll.
	/// </summary>
	[System.Serializable]
	public class Till : AbstractAction, ISerializationCallbackReceiver
	{
		[Inject] [NotNull] private ObjectFactory objectFactory = default;
		[Inject] [NotNull] private SignalBus signalBus = default;
		[NotNull] public Tile tile;

		[SerializeField] private Vector3 _tile;


		public override float Duration => 12f;
        public override string Animation => "Work";
		/// <summary>
		/// Tile converts to Vector3 here and in OnBeforeSerialize.
		/// </summary>
		public override Vector3 GizmoPosition => tile;

		//---------------------

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{
			objectFactory = injectionFastPath.objectFactory;
			signalBus = injectionFastPath.signalBus;
		}

		public Till Init([NotNull] Tile __tile)
		{
			if (__tile == null)
			{
				throw new ArgumentNullException(nameof(__tile));
			}

			tile = __tile;
			return this;
		}

		public override void RequestResources(List<System.Object> Resources)
		{
			Resources.Add(tile);
		}

		//---------------------

		public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
		{
			// Same attempt shape as the other work actions: five rounds of 1.2 s, and the whole
			// attempt repeats after each failed roll.
			while (true)
			{
				for (int i = 0; i < 5; i++)
				{
					if(actor==null)
					{
						Debug.LogWarning("actor == null");
						yield break;
					}
					// If the tile loses its zone mid-work, the action stops and no farmland is
					// created.
					if(tile.zone==null)
					{
						Debug.LogWarning("tile.zone");
						yield break;
					}

					signalBus.Fire(new Signal.SmokeCloudEvent(tile, 0.0f, "TillCloud"));
					signalBus.Fire(new Signal.WorkSoundEvent("Till", actor.gameObject));

					float waitUntil = Time.time + this.Duration / 10f;
					while (Time.time < waitUntil)
					{
						yield return null;
					}
				}
				if (UnityEngine.Random.value < successChance)
				{
					break;
				}
				signalBus.Fire(new Signal.FailEvent(actor));
			}

			signalBus.Fire(new Signal.SmokeCloudEvent(tile, 0.0f, "TillCloud"));

			// Farmland is created only if the zone is still a FarmZoneCC, since the zone can
			// change or vanish during the work.
			if ((tile.zone != null) && (tile.zone is FarmZoneCC) && (actor != null) && (actor.gameObject != null))
			{
				signalBus.Fire(new Signal.WorkSoundEvent("Till", actor.gameObject));
				objectFactory.Create("Farmland", tile.x, tile.y, null, 0, 0, -1, Faction.Neutral, true);
			}
		}

		public void OnBeforeSerialize()
		{
			// Saved by position and looked up again through TileManager.GetNotNull on load.
			_tile = tile;
		}
		public override void OnDelayedDeserialize()
		{
			tile = TileManager.GetNotNull(_tile);
		}
	}
}
