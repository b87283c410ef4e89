/*
 * Implements combat training against a training dummy. The actor strikes five times. Each strike
 * shrinks the dummy to 11/12 of unit scale, fires a melee sound and waits two animation sync
 * points. It then restores the dummy's scale and waits one more animation frame. Timing follows
 * the actor's animation clock signal rather than Duration. The dummy is claimed through
 * RequestResources and saved as a string that OnDelayedDeserialize resolves back.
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
    /// Combat training
    /// </summary>
    [Serializable]
    public class CombatTrain : AbstractAction, ISerializationCallbackReceiver
    {
        [Inject, NotNull]
        SignalBus signalBus;

        public TrainingDummyCC enemy;
        [UnityEngine.SerializeField]
        private string _enemy;
        public override Vector3 GizmoPosition { get => enemy.SafePosition(); }

        public override float Duration => 1.5f;

        public override string Animation => "Attack";

        public override string ToString()
        {
            return String.Format("CombatTrain {0}", enemy);
        }

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            signalBus = injectionFastPath.signalBus;
        }

        public CombatTrain Init([NotNull] TrainingDummyCC __enemy)
        {
            if (__enemy == null)
                throw new System.ArgumentNullException("__enemy");
            enemy = __enemy;
            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            // Adds the dummy to the resource list only while it still exists.
            if (enemy != null && enemy.gameObject != null)
                Resources.Add(enemy);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            if (enemy == null) yield break;

            for (int i = 0; i < 5; i++)
            {
                // Checked on every strike because the dummy or actor can disappear while the
                // coroutine waits between yields.
                if (enemy == null || enemy.transform == null || actor == null) yield break;
                // The brief shrink to 11/12 is the visible hit reaction. Full scale is set again
                // after the sync wait.
                enemy.transform.localScale = Vector3.one * 11 / 12;
                signalBus.Fire(new Signal.WorkSoundEvent("MeleeCombat", enemy.gameObject));

                AnimationCC ac = actor.GetComponent<AnimationCC>();
                // A missing animation component or clock signal throws instead of being skipped,
                // because every wait in the loop depends on the clock signal.
                if (ac == null) throw new ArgumentNullException(nameof(ac));
                ClockSignal acClockSignal = ac.RequestClockSignal();
                if (acClockSignal == null) throw new ArgumentNullException(nameof(acClockSignal));
                IEnumerator syncWait = acClockSignal.WaitForSyncFramewise(2);
                // The nested enumerator is stepped by hand with one frame yielded per step, so its
                // wait runs inside this coroutine.
                while (syncWait.MoveNext())
                {
                    yield return null;
                }
                if (enemy == null || actor == null) yield break;
                enemy.transform.localScale = Vector3.one;
                if (ac != null)
                {
                    IEnumerator frameWait = acClockSignal.WaitForFrameFramewise();
                    while (frameWait.MoveNext())
                    {
                        yield return null;
                    }
                }
            }
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.MonoBehaviourToString(enemy, ref _enemy);
        }

        public override void OnDelayedDeserialize()
        {
            SerializationUtil.StringToMonoBehaviour(_enemy, ref enemy);
        }
    }
}
