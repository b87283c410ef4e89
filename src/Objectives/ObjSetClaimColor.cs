/*
 * Done when the claim named by ObjectID has a color value one below info.Target, so a Target of 3
 * needs color 2; that claim is also the camera target.
 */
using UnityEngine;

namespace Objectives
{
    public class ObjSetClaimColor : AbstractObjective
    {
        public override bool HasTarget()
        {
            return true;
        }

        public override GameObject Target()
        {
            return this.exactSpawner.GetNamedObject(this.info.ObjectID.NN("Object ID"));
        }

        public override bool Done()
        {
            return this.exactSpawner.GetNamedObject<ClaimCC>(this.info.ObjectID.NN("Object ID")).color ==
                   this.info.Target - 1;
        }
    }
}
