/*
 * Decides per train whether to drive or stop. ShouldDrive needs an active locomotive that isn't
 * waiting at a station, an advanceable curve, no red semaphore within 5 ahead, a current track and
 * no arrival. ShouldStop stops on a missing train, a red semaphore within 2 or arrival at offset
 * -1.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class TrainMoveChecker
{
    private const int preBrakeDistance = 3;
    public bool ShouldDrive([NotNull]in Train train)
    {
        if (train          ==null)    throw new NullReferenceException("GetCurveManager()");
        if (train.locomotive==null)   throw new NullReferenceException("train.locomotive");
        if (!train.locomotive.active || train.locomotive.waitAtStation) return false;

        if(train.curveManager==null) throw new NullReferenceException("train.curveManager");
        
        if (!train.curveManager.CanAdvance(train.locomotive.relativePosition)) return false;
        // A red signal between 2 and 5 ahead neither restarts a waiting train nor stops a moving
        // one.
        if (RedSemaphoreAhead(train           ,5))                return false;
        if(train.curveManager.CurrentTrack()==null)                        return false;
        if (train.curveManager.Arrived(train.locomotive.relativePosition))  return false;
        return true;
    }

    public bool ShouldStop([CanBeNull]in Train train)
    {
        if (train == null                                      ) return true;
        if (RedSemaphoreAhead      (train         ,  2)        ) return true;
        if (train.curveManager.Arrived(train.locomotive.relativePosition,-1)) return true;
        return false;
    }
        bool RedSemaphoreAhead([NotNull]in Train train,int lookAhead)
        => train.curveManager.NextSemaphoreRed(lookAhead);
}
