/*
 * Done when the object named by ObjectID lists the logistics client of the object named by
 * Object2ID among its input stockpiles. The first object is also the camera target.
 */
using System.Linq;
using UnityEngine;

namespace Objectives
{
    public class ObjSetWorkshopInput : AbstractObjective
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
            IInputStockpiles inStockpiles =
                this.exactSpawner.GetNamedObject(this.info.ObjectID.NN("Object ID"))
                    .GetComponent<IInputStockpiles>()
                    .NN("lc1: " + this.info.ObjectID);
            ILogisticsClient logisticsClient =
                this.exactSpawner.GetNamedObject(this.info.Object2ID.NN("Object2 ID"))
                    .GetComponent<ILogisticsClient>()
                    .NN("lc2: " + this.info.Object2ID);
            // Only the first object's input list is checked; what the second object records is not
            // looked at.
            return inStockpiles.InputStockpiles.Contains(logisticsClient);
        }
    }
}
