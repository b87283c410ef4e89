/*
 * Moves an actor into a house. The action claims the house as a resource and plays a dance for
 * four seconds. It then removes the actor from its current house's inhabitants, fulfils its
 * Housing need and adds it to the new house. The house reference is saved as a string and restored
 * after loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Actions
{
    [Serializable]
    public class MoveIntoHouse : AbstractAction, ISerializationCallbackReceiver
    {
        public HouseCC house;

        public override GameObject GizmoObject => house != null && house.gameObject != null ? house.gameObject : null;

        /// <summary>
        /// Also the length of the wait in TaskExecute, in seconds.
        /// </summary>
        public override float Duration => 4;

        public override string Animation => "Dance";

        [SerializeField] private string _house;

        public MoveIntoHouse Init([NotNull] HouseCC __house)
        {
            if (__house == null) throw new ArgumentNullException(nameof(__house));
            house = __house;
            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            Resources.Add(house);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            var waitUntil = Time.time + Duration;
            while (Time.time < waitUntil)
            {
                yield return null;
            }

            // The actor leaves its old house before joining the new one. If both are the same
            // house, it is removed and then added back.
            if (actor != null && actor.house != null)
            {
                actor.house.inhabitants.SafeRemove(actor);
            }

            // Skipped if the actor or house was destroyed during the wait; in that case the actor
            // has still left its old house.
            if (actor != null && house != null && house.gameObject != null && actor.gameObject != null)
            {
                actor.needCollection.Get("Housing").Fulfill(100, 100);
                house.AddInhabitant(actor);
            }
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.MonoBehaviourToString(house, ref _house);
        }

        public override void OnDelayedDeserialize()
        {
            SerializationUtil.StringToMonoBehaviour(_house, ref house);
        }
    }
}
