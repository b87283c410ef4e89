/*
 * Controller for combat robots; it takes nothing from the injection fast path.
 */
using System;
using UnityEngine;
using Zenject;

[Serializable]
public class CombatRobotCC : WorldObjectController<CombatRobotInfo>
{
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
    }
}
