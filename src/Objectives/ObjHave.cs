/*
 * Counts the items of the objective's object type. It adds those tracked as items by the tag
 * repository to those in the ship's cargo hold.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Have X of an item.
    /// </summary>
    public class ObjHave : AbstractCountingObjective
    {
        [Inject]
        [NotNull] private TagRepo tagRepo;

        public override int Current()
        {
            ObjectType otype = this.objectTypeRepo.Get(this.info.ObjectType.NN("?"));
            var c = this.tagRepo.Items.Count(o => o != null && ExtMetaGameObject.HasMeta(o) &&
                                                  ExtMetaGameObject.GetObjectType(o) == otype);
            var b = 0;
            // Without a ship instance the cargo adds nothing; 3 tracked items and 2 in cargo give
            // 5.
            if (ShipCC.instance != null)
            {
                b = ShipCC.instance.cargoHold.Count(otype);
            }

            return c + b;
        }
    }
}
