/*
 * Puts an actor to sleep on a tile, optionally inside a house, and fills its Sleep need over a
 * series of clock waits. IsSleeping is set while the loop runs, and a visibility check runs when a
 * house was given. Each step waits eight synced animation frames and then fulfills part of the
 * need.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    [Serializable]
    public class Sleep : AbstractAction, ISerializationCallbackReceiver
    {
        [Inject, NotNull] private SignalBus signalBus;

        public Tile tile;
        private HouseCC house;

        public override float Duration => 30;
        public override String Animation => "Sleep";
        public override Vector3 GizmoPosition => tile;

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            signalBus = injectionFastPath.signalBus;
        }

        public Sleep Init ([NotNull]Tile __tile, [CanBeNull]HouseCC __house)
        {
            if (__tile == null) throw new ArgumentNullException(nameof(__tile));
            tile = __tile;
            house = __house;
            return this;
        }

        /// <summary>
        /// Sleep claims no resources.
        /// </summary>
        public override void RequestResources (List<object> Resources)
        {
        }

        public override IEnumerator TaskExecute (ActorCC actor, float successChance, float critChance)
        {
            if (actor == null) yield break;

            AnimationCC animationCc = actor.GetComponent<AnimationCC>();
            if (animationCc == null) throw new ArgumentNullException(nameof(animationCc));

            ClockSignal clockSignal = animationCc.RequestClockSignal();

            actor.IsSleeping = true;
            if (house != null)
            {
                VisibilityUpdater vu = actor.GetComponent<VisibilityUpdater>();
                vu?.CheckVisibility();
            }

            // With Duration 30, steps is 15, and each step fulfills 110/15 ≈ 7.33, which totals
            // 110 over a full sleep.
            int steps = Mathf.CeilToInt(Duration / 2f);
            for (int i=0;i<steps;i++)
            {
                // Leaves early if the actor was destroyed before or during the wait.
                if (actor == null || actor.gameObject == null) yield break;
                IEnumerator wait = clockSignal.WaitForSyncFramewise(8);
                while (wait.MoveNext()) yield return null;

                if (actor == null || actor.gameObject == null) yield break;
                actor.needCollection.SafeGet("Sleep")?.Fulfill(110f/ steps, 100f);

                // Actors without a house show a sleep cloud on each step.
                if (actor.house == null)
                    signalBus.Fire(new Signal.SmokeCloudEvent(actor.gameObject.SafePosition(), 0.75f, "SleepCloud"));
            }

            // Reached only after all steps complete.
            actor.IsSleeping = false;
        }

        [SerializeField] private      Vector3 _tile;

        public void OnBeforeSerialize()
        {
            _tile = tile;
        }

        public override void OnDelayedDeserialize()
        {
            base.OnDelayedDeserialize();
            // The tile is resolved again from its stored position after the base restore.
            tile = TileManager.GetNotNull(_tile);
        }
    }
}
