/*
 * Done when the object named by ObjectID lists the object named by Object2ID among its logistics
 * targets. Both are looked up by name through the spawner, and the first one is also the camera
 * target.
 */
using UnityEngine;

namespace Objectives
{
    /// <summary>
    ///     Objective: Link objects that want to be linked....
    /// </summary>
    public class ObjLogisticsLink : AbstractObjective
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
            ILogisticsClient logisticsClient =
                this.exactSpawner.GetNamedObject(this.info.ObjectID.NN("Object ID"))
                    .GetComponent<ILogisticsClient>()
                    .NN("lc1 for " + this.info.ObjectID);
            ILogisticsClient logisticsClient2 =
                this.exactSpawner.GetNamedObject(this.info.Object2ID.NN("Object2 ID"))
                    .GetComponent<ILogisticsClient>()
                    .NN("lc2 for " + this.info.Object2ID);
            // The check runs one way only: a link recorded only on the second object's client does
            // not complete the objective.
            return logisticsClient.GetLogisticsTargets().Contains(logisticsClient2);
        }
    }
}
