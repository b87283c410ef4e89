namespace Objectives
{
    public class ObjSetZoneColorActive : AbstractObjective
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
            // Target is one-based in the objective data, so a Target of 1 checks colour index 0.
            return exactSpawner.GetNamedObject<ActorCC>(info.ObjectID.NN("Object ID")).colorRestriction
                .ColorIsActive(info.Target - 1);
        }
    }
}
