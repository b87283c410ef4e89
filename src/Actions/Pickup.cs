/*
 * Wraps a request for an actor to pick up one GameObject as a schedulable action, and hands the
 * actual pickup to the actor's CarryCC. At runtime the target is held as a live reference, and
 * during serialization it is held as a string. OnBeforeSerialize writes that string, and
 * OnDelayedDeserialize turns it back into a reference later, once objects can be looked up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Actions
{
    [Serializable]
    public class Pickup : AbstractAction, ISerializationCallbackReceiver
    {
        public GameObject objectToPickUp;


        // delayed deserialization
        [SerializeField] private string _objectToPickUp;

        public override GameObject GizmoObject => objectToPickUp;

        [NotNull]
        public Pickup Init ([NotNull]GameObject __objectToPickUp)
        {
            if (__objectToPickUp == null) throw new ArgumentNullException(nameof(__objectToPickUp));
            objectToPickUp = __objectToPickUp;
            return this;
        }

        public override void RequestResources (List<object> Resources)
        {
            // Only a non-null target is reported as a resource, so an action whose object was
            // destroyed claims nothing.
            if (objectToPickUp != null) Resources.Add(objectToPickUp);
        }


        public override IEnumerator TaskExecute (ActorCC actor, float successChance, float critChance)
        {
            // A missing actor or target ends the action quietly without picking anything up.
            if (actor == null || objectToPickUp == null) yield break;

            CarryCC carryCc = actor.GetComponent<CarryCC>();
            if (carryCc == null) throw new ArgumentNullException(nameof(carryCc));

            carryCc.Pickup(objectToPickUp);
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.GameObjectToString(objectToPickUp, ref _objectToPickUp);

        }

        public override void OnDelayedDeserialize()
        {
            SerializationUtil.StringToGameObject(_objectToPickUp, ref objectToPickUp);

        }
    }
}
