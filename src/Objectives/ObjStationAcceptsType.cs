namespace Objectives
{
    public class ObjStationAcceptsType : AbstractObjective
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
            ObjectType type = objectTypeRepo.Get(info.ObjectType.NN("objecttype"));
            // The station object must carry an ITypeFilterOwner component; otherwise the check
            // matches the stockpile one.
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID")).GetComponent<ITypeFilterOwner>()
                .NN("Stockpile zone").GetTypeFilter().AcceptsType(type);
        }
    }
}
