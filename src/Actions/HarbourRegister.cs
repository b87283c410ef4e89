/*
 * Reserves an object at a harbour through ReserveSafe and finishes at once. It needs no injected
 * services and requests no resources. Both GameObject references are saved as strings through
 * SerializationUtil before serialization and turned back into objects in OnDelayedDeserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Actions
{
    [Serializable]
    public class HarbourRegister : AbstractAction, ISerializationCallbackReceiver
    {
        public GameObject objectToRegister;
        public GameObject harbour;

        /// <summary>
        /// Holds the string form of objectToRegister, despite its name.
        /// </summary>
        [SerializeField] private string _objectToPickUp;
        [SerializeField] private string _harbour;

        public override GameObject GizmoObject => objectToRegister;

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
        }

        [JetBrains.Annotations.NotNull]
        public HarbourRegister Init([JetBrains.Annotations.NotNull] GameObject __objectToPickUp,
            [JetBrains.Annotations.NotNull] GameObject __harbour)
        {
            if (__objectToPickUp == null) throw new ArgumentNullException(nameof(__objectToPickUp));
            objectToRegister = __objectToPickUp;
            if (__harbour == null) throw new ArgumentNullException(nameof(__harbour));
            harbour = __harbour;

            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            // No resources needed
        }

        /// <summary>
        /// Completes on the first MoveNext. If either object has been destroyed or was never set,
        /// nothing is reserved.
        /// </summary>
        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            if (harbour != null && objectToRegister != null)
                harbour.ReserveSafe(objectToRegister);

            yield break;
        }

        // Before serialization
        public void OnBeforeSerialize()
        {
            SerializationUtil.GameObjectToString(objectToRegister, ref _objectToPickUp);
            SerializationUtil.GameObjectToString(harbour, ref _harbour);
        }

        public override void OnDelayedDeserialize()
        {
            SerializationUtil.StringToGameObject(_objectToPickUp, ref objectToRegister);
            SerializationUtil.StringToGameObject(_harbour, ref harbour);
        }
    }
}
