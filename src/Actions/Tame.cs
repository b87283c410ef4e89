using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
	
	/// <summary>
	/// Moves a pasture animal into a pasture. Both are reserved, and the taming rounds repeat until
	/// a success roll passes.
	/// </summary>
	[System.Serializable]
	public class Tame : AbstractAction, ISerializationCallbackReceiver
	{
		[Inject][NotNull] private SignalBus signalBus;
		[NotNull] private PastureAnimalCC animal;
		[NotNull] private PastureZoneCC pasture;

		[SerializeField] private string _pasture;
		[SerializeField] private string _animal;


		public override float Duration { get { return 12f; } }
        public override string Animation { get { return "Work"; } }

		//---------------------

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{
			signalBus = injectionFastPath.signalBus;
		}

		public Tame Init([NotNull] PastureAnimalCC __animal, [NotNull] PastureZoneCC __pasture)
		{
			if (!__animal) throw new System.ArgumentNullException(nameof(__animal));
			this.animal = __animal;
			if (!__pasture) throw new System.ArgumentNullException(nameof(__pasture));
			this.pasture = __pasture;
			return this;
		}

		public override void RequestResources(List<System.Object> Resources)
		{
            Resources.Add(animal);
			Resources.Add(pasture);
		}

		//---------------------

		public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
		{
			// Each attempt is five rounds of Duration/10, so 1.2 s each and 6 s in total. A failed
			// roll fires FailEvent and starts another attempt.
			while (true)
			{
				for (int i = 0; i < 5; i++)
				{
					// Destroyed Unity objects compare equal to null, so the action ends quietly if
					// any target is gone.
					if (actor == null) { yield break; }
					if (animal == null) { yield break; }
					if (pasture == null) { yield break; }
					signalBus.Fire(new Signal.SmokeCloudEvent(actor.SafePosition(), "TamingCloud"));
					signalBus.Fire(new Signal.SmokeCloudEvent(animal.SafePosition(), "TamingCloud"));

					float waitUntil = Time.time + this.Duration / 10f;
					while (Time.time < waitUntil) yield return null;
				}
				// A successChance of 0 or less never passes, so the loop then ends only when a
				// target is destroyed.
				if (UnityEngine.Random.value < successChance)
				{
					break;
				}

				signalBus.Fire(new Signal.FailEvent(actor));
			}

			// Checked again because either target can be destroyed during the last wait.
			if ((pasture!=null)&&(animal!=null))
			{
				animal.SetPasture(pasture);
			}
		}

		public void OnBeforeSerialize()
		{
			this.pasture.MonoBehaviourToString(ref this._pasture);
			this.animal.MonoBehaviourToString(ref this._animal);
		}

		public override void OnDelayedDeserialize()
		{
			this._pasture.StringToMonoBehaviour(ref this.pasture);
			this._animal.StringToMonoBehaviour(ref this.animal);
		}
	}
}
