/*
 * Implements a melee attack action that runs as a coroutine. It first checks that the target can
 * still be attacked, then shows an attack frame, applies the actor's attack damage once and fires
 * a combat sound signal. It then holds for the rest of Duration before showing a rest frame. The
 * target is kept as a live component reference and, for saving, as a string in _enemy.
 * OnBeforeSerialize writes that string and OnDelayedDeserialize resolves it back, so both must run
 * for a loaded attack to find its target. The signal bus arrives through InjectFrom.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    /// <summary>
    /// Causes the performer to initiate a melee attack against target
    /// </summary>
    [Serializable]
    public class Attack : AbstractAction, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Target of the attack. Init requires it to be non-null, but it can be null later, which
        /// TaskExecute and GizmoPosition check.
        /// </summary>
        public HitpointCC enemy;
        [UnityEngine.SerializeField]
        private string _enemy;
        public override Vector3 GizmoPosition { get => enemy != null && enemy.transform != null ? enemy.transform.position : default(Vector3); }

        [Inject, NotNull]
        SignalBus signalBus;

        public const float GlobalFactor = 0.25f;

        public override float Duration => 0.75f;

        public override string ToString()
        {
            return String.Format("Attack {0}", enemy);
        }

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            signalBus = injectionFastPath.signalBus;
        }

        [NotNull]
        public Attack Init([NotNull] HitpointCC __enemy)
        {
            if (__enemy == null)
                throw new System.ArgumentNullException("__enemy");
            enemy = __enemy;
            return this;
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            // A dead or missing actor, a missing target, or a target without ActorCC each end the
            // attack before any damage is done.
            if (actor == null || actor.dead) yield break;
            if (enemy == null) yield break;
            ActorCC enemyactor = enemy.GetComponent<ActorCC>();
            if (enemyactor == null) yield break;
            // The hit only lands when the target has a current task and every Goto in that task
            // has arrived. A target with no task, or one still walking, is left alone.
            if (enemyactor.workSystem.task == null || enemyactor.workSystem.task.actions.OfType<Goto>().Any(g => !g.HasArrived(enemyactor))) yield break;

            AnimationCC animationCc = actor.GetComponent<AnimationCC>();
            if (animationCc != null && actor.GetComponent<DeathController>() == null) animationCc.SetFrameManual(3);

            float baseDamage = actor.AttackDamage();
            // Damage is rounded to a whole number before it is applied, e.g. a base of 2.6 becomes
            // 3.
            float damage = (int)Mathf.RoundToInt(baseDamage);
            enemy.Damage((int)damage, false);

            if (enemy != null && enemy.gameObject != null)
            {
                signalBus.Fire(new Signal.WorkSoundEvent("MeleeCombat", enemy.gameObject));
            }

            // After half a second the attack frame is replaced. The loop below waits the rest of
            // Duration, 0.75 - 0.5 = 0.25 seconds, so the whole action lasts Duration.
            yield return new WaitForSeconds(0.5f);

            // The actor may die during the pause, so it is checked again before its animation is
            // touched.
            if (actor == null || actor.dead) yield break;

            animationCc = actor.GetComponent<AnimationCC>();
            if (animationCc != null && actor.GetComponent<DeathController>() == null) animationCc.SetFrameManual(1);

            float waitUntil = Time.time + Duration - 0.5f;
            while (Time.time < waitUntil)
            {
                yield return null;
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
