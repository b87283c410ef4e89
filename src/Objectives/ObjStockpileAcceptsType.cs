using JetBrains.Annotations;

namespace Objectives
{
    public class ObjStockpileAcceptsType : AbstractObjective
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
            ITypeFilterOwner filterZone =
                exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID")).GetComponent<ITypeFilterOwner>()
                    .NN("Stockpile zone");
            // Passes whenever the filter accepts the configured type, whatever else it accepts;
            // this differs from the only-type objective.
            return filterZone.GetTypeFilter()
                .AcceptsType(type);
        }
    }
}
