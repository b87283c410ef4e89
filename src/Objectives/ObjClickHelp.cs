/*
 * Objective that points at the ship instance, if it still exists, and completes once
 * ObjectiveUpdater.GotoUsed is set.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Objectives {
    public class ObjClickHelp : AbstractObjective {
        public override bool HasTarget()
        {
            return true;
        }
        
        public override GameObject Target()
        {
            return ExtGameObject.Real(ShipCC.instance)?.gameObject;
        }

        public override bool Done()
        {
            return ObjectiveUpdater.GotoUsed;
        }
    }
}
