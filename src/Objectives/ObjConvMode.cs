namespace Objectives
{
    public class ObjConvMode : AbstractObjective
    {
        public override bool HasTarget()
        {
            return true;
        }

        public override UnityEngine.GameObject Target()
        {
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"));
        }

        public override bool Done()
        {
            // Reads the current flag, so this turns false again if the depot leaves conveyor mode.
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID")).GetComponent<DepotStorageCC>()
                .NN("DepotStorageCC").conveyorLogisticsMode;
        }
    }
}
