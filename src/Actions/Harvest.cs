using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    /// <summary>
    /// Harvests a grown plant: a few work strokes, then one unit is mined from it; the actor holds
    /// the produce and the task handed back carries it to a stockpile.
    /// </summary>
    [Serializable]
    public class Harvest : AbstractAction, ISerializationCallbackReceiver
    {
        [CanBeNull] public PlantCC plant;
        [CanBeNull] private Tile tile;
        [NotNull] private MiningExecutor miningExecutor;
        [NotNull] private SignalBus signalBus;

        [SerializeField] private string _plant;

        /// <summary>
        /// Number of one-second strokes.
        /// </summary>
        public override float Duration => 3f;
        public override string Animation => "Work";

        public override Vector3 GizmoPosition => plant != null && plant.transform != null
            ? plant.transform.position
            : default(Vector3);

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            miningExecutor = injectionFastPath.miningExecutor;
            signalBus = injectionFastPath.signalBus;
        }

        [NotNull]
        public Harvest Init([NotNull] PlantCC __plant)
        {
            if (__plant == null) throw new ArgumentNullException(nameof(__plant));
            plant = __plant;
            tile = __plant.GetTile();
            return this;
        }

        /// <summary>
        /// The plant's tile is claimed, so the farm offers it to nobody else meanwhile.
        /// </summary>
        public override void RequestResources(List<object> Resources)
        {
            if (tile != null) Resources.Add(tile);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            for (int i = 0; i < Duration; i++)
            {
                if (actor == null || plant == null) yield break;
                signalBus.Fire(new Signal.SmokeCloudEvent(plant.SafePosition(), "PlantCloud"));
                signalBus.Fire(new Signal.WorkSoundEvent("Harvest", actor.gameObject));

                float waitUntil = Time.time + 1f;
                while (Time.time < waitUntil) yield return null;
            }

            // The plant may be gone or not grown any more after the strokes; then nothing is taken.
            if (actor == null || plant == null || !plant.IsGrown) yield break;

            var task = miningExecutor.Mine(plant.gameObject, actor.workSystem.task, actor, null, tile,
                UnityEngine.Random.value < critChance);
            if (task != null)
            {
                actor.workSystem.QueueTask(task);
            }
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.MonoBehaviourToString(plant, ref _plant);
        }

        public override void OnDelayedDeserialize()
        {
            SerializationUtil.StringToMonoBehaviour(_plant, ref plant);
            tile = plant != null ? plant.GetTile() : null;
        }
    }
}
