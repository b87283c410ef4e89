namespace Objectives
{
    public class ObjSetZoneColorInactive : AbstractObjective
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
            // Uses the same one-based Target as the active check and is done while that colour is
            // off.
            return !exactSpawner.GetNamedObject<ActorCC>(info.ObjectID.NN("Object ID")).colorRestriction.ColorIsActive(
                info.Target - 1);
        }
    }
}
