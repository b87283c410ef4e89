using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
    public class ObjTrainSchedule : AbstractObjective
    {
        [Inject, NotNull, ItemNotNull] private List<LocomotiveCC> locomotives;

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
            TrainStationCC station = exactSpawner.GetNamedObject<TrainStationCC>(info.ObjectID.NN("Object ID"));
            // Target is a zero-based locomotive index. The Count check keeps it below the list
            // size, and a locomotive without a train counts as not done.
            return locomotives.Count > info.Target &&
                   (locomotives[info.Target].train?.GetSchedule().Contains(station) ?? false);
        }
    }
}
