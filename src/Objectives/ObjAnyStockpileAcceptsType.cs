/*
 * Objective completed once any stockpile zone's type filter accepts the object type named in the
 * objective info. It points the player at the first stockpile zone.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    public class ObjAnyStockpileAcceptsType : AbstractObjective
    {
        [Inject] [NotNull] [ItemNotNull] private List<StockpileZoneCC> stockpileZoneCcs;
        
        public override bool HasTarget()
        {
            return true;
        }
        
        public override GameObject Target()
        {
            // Null when no stockpile zone exists.
            StockpileZoneCC zone = stockpileZoneCcs.FirstOrDefault();
            if (zone != null)
            {
                return zone.gameObject;
            }

            return null;
        }

        public override bool Done()
        {
            ObjectType objectType = objectTypeRepo.Get(info.ObjectType.NN("objecttype"));
            // With no stockpile zones, Any returns false and the objective stays open.
            return stockpileZoneCcs.Any(s => s.typeFilter.AcceptsType(objectType));
        }
    }
}
