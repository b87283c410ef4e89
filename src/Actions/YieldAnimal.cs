using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{

	/// <summary>
	/// Collects an animal's yield onto an output tile. After a success roll, the animal may hand
	/// back a follow-up task.
	/// </summary>
	[System.Serializable]
	public class YieldAnimal : AbstractAction, ISerializationCallbackReceiver
	{
		[Inject][NotNull] private SignalBus signalBus = default;
		[NotNull] private PastureAnimalCC animal;
		[NotNull] private Tile outputPlace;

		[SerializeField] private string _animal;
		[SerializeField] private Vector3 _outputPlace;

		//---------------------

		public override float Duration { get { return 12f; } }
        public override string Animation { get { return "Work"; } }

		//---------------------

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{
			signalBus = injectionFastPath.signalBus;
		}

		public YieldAnimal Init([NotNull] PastureAnimalCC __animal, [NotNull] Tile __outputPlace)
		{
			if (!__animal) throw new ArgumentNullException(nameof(__animal));
			this.animal = __animal;
			this.outputPlace = __outputPlace ?? throw new ArgumentNullException(nameof(__outputPlace));
			return this;
		}

		public override void RequestResources(List<System.Object> Resources)
		{
			Resources.Add(animal);
			Resources.Add(outputPlace);
		}

		//---------------------

		public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
		{
			while (true)
			{
				// Each attempt is five rounds of Duration/10, so 1.2 s each and 6 s in total. A
				// failure fires FailEvent and repeats the attempt.
				for (int i = 0; i < 5; i++)
				{
					if (actor == null)
					{
						Debug.LogWarning("actor == null");
						yield break;
					}
					if (animal == null)
					{
						Debug.LogWarning("animal");
						yield break;
					}

					signalBus.Fire(new Signal.SmokeCloudEvent(animal.SafePosition(), 0.0f, "TillCloud"));
					if(actor==null)
					{
						throw new NullReferenceException("actor");
					}
					signalBus.Fire(new Signal.WorkSoundEvent("Till", actor.gameObject));

					float waitUntil = Time.time + this.Duration / 10f;
					while (Time.time < waitUntil)
					{
						yield return null;
					}
				}
				// A successChance of 0 or less never passes, so the loop then ends only when the
				// actor or the animal is destroyed.
				if (UnityEngine.Random.value < successChance)
				{
					break;
				}
				signalBus.Fire(new Signal.FailEvent(actor));
			}

			// The animal can be destroyed during the last wait, so the closing cloud is skipped
			// then.
			if(animal!=null)
			{
				signalBus.Fire(new Signal.SmokeCloudEvent(animal.SafePosition(), 0.0f, "TillCloud"));
			}



			if ((animal != null) && (outputPlace != null))
			{
				// Any task the animal returns is queued on the same actor.
				Task _task = animal.YieldAnimal(actor, outputPlace);
				if (_task != null)
				{
					actor.workSystem.QueueTask(_task);
				}
			}
		}

		public void OnBeforeSerialize()
		{
			this.animal.MonoBehaviourToString(ref this._animal);
			// The tile is saved by position.
			this._outputPlace=this.outputPlace;
		}
		public override void OnDelayedDeserialize()
		{
			// An unknown position stops loading with an ArgumentException that carries the saved
			// coordinates.
			this.outputPlace = TileManager.Get(this._outputPlace) ?? throw new ArgumentException($"outputplace invalid {this._outputPlace}");
			this._animal.StringToMonoBehaviour(ref this.animal);
		}
	}
}
