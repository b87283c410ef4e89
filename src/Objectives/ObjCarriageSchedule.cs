/*
 * Objective completed when one carriage's schedule includes the station named by the info's object
 * ID. That station is also the target shown to the player.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    public class ObjCarriageSchedule : AbstractObjective
    {
        [Inject, NotNull, ItemNotNull] private List<CarriageCC> carriages;
        
        public override bool HasTarget()
        {
            return true;
        }
        
        public override GameObject Target()
        {
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"));
        }

        public override bool Done()
        {
            CarriageStationCC obj = exactSpawner.GetNamedObject<CarriageStationCC>(info.ObjectID.NN("Object ID"));
            // info.Target is a 1-based carriage number: Target 2 checks carriages[1], and with
            // fewer carriages than that the objective stays unfinished.
            int index = info.Target - 1;
            return carriages.Count > index && carriages[index].GetSchedule().Contains(obj);
        }
    }
}
