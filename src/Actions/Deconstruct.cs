/*
 * Implements taking a structure apart. The actor works through five equal steps of the five-second
 * Duration, each firing a smoke cloud on the target's tile and a work sound. It then fires a
 * deconstruct sound and calls Deconstruct on the target, passing the actor. The target is claimed
 * through RequestResources and saved as a string that is resolved on delayed deserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    /// <summary>
    /// Deconstruct the task
    /// </summary>
    [Serializable]
    public class Deconstruct : AbstractAction, ISerializationCallbackReceiver
    {
        [Inject, NotNull]
        SignalBus signalBus;

        private DeconstructCC task;
        [UnityEngine.SerializeField]
        private string _task;

        public override float Duration => 5;
        public override string Animation => "Work";
        public override Vector3 GizmoPosition { get => task != null && task.transform != null ? task.transform.position : default(Vector3); }

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            signalBus = injectionFastPath.signalBus;
        }

        public Deconstruct Init([NotNull] DeconstructCC __task)
        {
            if (__task == null)
                throw new System.ArgumentNullException("__task");
            task = __task;
            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            if (task != null)
                Resources.Add(task);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            // A vanished target ends the work quietly, while a missing actor throws. Each step
            // waits Duration / 5 = 1 second.
            for (int i = 0; i < 5; i++)
            {
                if (task == null) yield break;
                if (actor == null) throw new NullReferenceException("actor");
                signalBus.Fire(new Signal.SmokeCloudEvent((Tile)task.gameObject.GetTile(), "MineCloud"));
                signalBus.Fire(new Signal.WorkSoundEvent("Construct", actor.gameObject));
                float waitUntil = Time.time + Duration / 5;
                while (Time.time < waitUntil) { yield return null; }
            }
            // Checked again because either the actor or the target may be gone after the final
            // wait.
            if (actor == null || task == null) yield break;
            signalBus.Fire(new Signal.WorkSoundEvent("Deconstruct", actor.gameObject));
            task.Deconstruct(actor);
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.MonoBehaviourToString(task, ref _task);
        }

        public override void OnDelayedDeserialize()
        {
            SerializationUtil.StringToMonoBehaviour(_task, ref task);
        }
    }
}
