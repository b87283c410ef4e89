/*
 * Plays the idle animation and finishes after a random wait, checked each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Actions
{
    [Serializable]
    public class Idle : AbstractAction
    {
        public override string Animation => "Idle";

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            // Random.value lies in [0, 1], so the wait is one to three seconds.
            var wait = 1 + UnityEngine.Random.value * 2;
            float WhenContinue = Time.time + wait;
            while (Time.time < WhenContinue)
            {
                yield return null;
            }
        }
    }
}
