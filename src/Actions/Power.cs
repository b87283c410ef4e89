/*
 * Has an actor drive a power generator by hand for a fixed run of steps, keeping the actor's and
 * the generator's animations in step. TaskExecute first waits for a sync point on the actor's
 * clock. It then runs 32 cycles of 4 frames: each frame calls GenerateTick, waits for the next
 * clock frame, sets the same manual frame on both animators and holds it for an eighth of a
 * second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using SyncItemsToAnimation = System.Action<string, UnityEngine.Sprite, float>;

namespace Actions
{
    public class Power : AbstractAction
    {
        public PowerGeneratorCC energyController;

        public override String Animation => "Walk";
        public override GameObject GizmoObject => energyController != null ? energyController.gameObject : null;

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
        }

        public Power Init([NotNull]PowerGeneratorCC _energyController)
        {
            if (_energyController == null) throw new ArgumentNullException(nameof(_energyController));
            energyController = _energyController;
            return this;
        }

        public override void RequestResources (List<object> list)
        {
            // Keeps whatever the base action claims and adds the generator.
            base.RequestResources(list);
            if (energyController != null) list.Add(energyController);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {

            if (actor == null) yield break;
            if (energyController == null) yield break;
            AnimationCC actoranimation = actor.GetComponent<AnimationCC>(); 
            if (actoranimation == null) yield break;
            AnimationCC energyControlleranimation = energyController.GetComponent<AnimationCC>();
            if (energyControlleranimation == null) yield break;
            ClockSignal cs = actoranimation.RequestClockSignal();
            if (cs == null) yield break;

            IEnumerator syncWait = cs.WaitForSyncFramewise(1);
            while (syncWait.MoveNext()) yield return null;

            // 32 cycles times 4 frames gives 128 ticks. At least 8/64 = 0.125 seconds per tick
            // makes the run last no less than 16 seconds.
            for(int i=0;i<32;++i)
            for(int f=0;f<4;++f)
            {
                // Cancellation, or the loss of the generator or either animator, stops the run
                // early after restoring the actor's normal animation speed.
                if(this.cancelled || energyController == null || actoranimation == null || energyControlleranimation == null)
                {
                    if (actoranimation != null) actoranimation.SetAnimationSpeedFactor(1);
                    yield break;
                }

                energyController.GenerateTick();
                IEnumerator frameWait = cs.WaitForFrameFramewise();
                while (frameWait.MoveNext()) yield return null;

                actoranimation.SetFrameManual(f);
                energyControlleranimation.SetFrameManual(f);
                float waitUntil = Time.time + 8f*1f/64;
                while(Time.time < waitUntil) yield return null;
            }

            // Restores normal animation speed once all ticks have run.
            actoranimation.SetAnimationSpeedFactor(1);

        }
        
        
    }
}
