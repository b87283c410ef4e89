/*
 * Counting objective whose current value is the number of locomotives, so it completes when that
 * count reaches the info target. The first train factory, if any, is the object to point at.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
    public class ObjBuildTrain : AbstractCountingObjective
    {
        [Inject, NotNull, ItemNotNull] private List<LocomotiveCC> locomotives;
        [Inject, NotNull, ItemNotNull] private List<TrainFactoryCC> trainFactories;
        
        public override bool HasTarget()
        {
            return true;
        }
        
        public override GameObject Target()
        {
            return ExtGameObject.Real(trainFactories.FirstOrDefault())?.gameObject;
        }

        public override int Current()
        {
            return locomotives.Count;
        }
    }
}
