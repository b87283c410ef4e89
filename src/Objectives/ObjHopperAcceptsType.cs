using JetBrains.Annotations;
using UnityEngine;

namespace Objectives
{
    public class ObjHopperAcceptsType : AbstractObjective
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
            try
            {
                ITypeFilterOwner filterZone =
                    exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID")).GetComponent<ITypeFilterOwner>()
                        .NN("Stockpile zone");
                return filterZone.GetTypeFilter()
                    .AcceptsType(type);
            }
            catch (System.Exception e)
            {
                // Exceptions from finding the hopper or reading its filter are logged and treated
                // as done, so this objective cannot stall on them. The type lookup above is
                // outside this guard.
                Debug.LogException(e);
                return true;
            }
        }
    }
}
