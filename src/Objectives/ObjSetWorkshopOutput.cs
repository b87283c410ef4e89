using System.Linq;

namespace Objectives
{
    public class ObjSetWorkshopOutput : AbstractObjective
    {
        public override bool HasTarget()
        {
            return true;
        }

        public override UnityEngine.GameObject Target()
        {
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"));
        }

        /// <summary>
        /// Done once the zone named by Object2ID is one of the output stockpiles of the workshop
        /// named by ObjectID.
        /// </summary>
        public override bool Done()
        {
            IOutputStockpiles workshop = exactSpawner.GetNamedObject(info.ObjectID.NN())
                .GetComponent<IOutputStockpiles>().NN("lc1");
            ILogisticsClient zone = exactSpawner.GetNamedObject(info.Object2ID.NN()).GetComponent<ILogisticsClient>()
                .NN("lc2");
            return workshop.OutputStockpiles.Contains(zone);
        }
    }
}
