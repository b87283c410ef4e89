namespace Objectives
{
    public class ObjStockpileAcceptsOnlyType : AbstractObjective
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
            ITypeFilterOwner filterZone = exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"))
                .GetComponent<ITypeFilterOwner>().NN("Stockpile zone");
            // Done only when the filter holds exactly one type and that type is the configured
            // one, so an empty filter never counts.
            return filterZone.GetTypeFilter().acceptedtypes.Count == 1 &&
                   filterZone.GetTypeFilter().AcceptsType(objectTypeRepo.Get(info.ObjectType.NN("objecttype")));
        }
    }
}
