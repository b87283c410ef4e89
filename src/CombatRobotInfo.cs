/*
 * Data type whose objects are run by a CombatRobotCC controller.
 */
using System;

[Serializable]
[Documentation("Information for combat robots.", DocumentationAttribute.EInfoType.Actor)]
public class CombatRobotInfo : ComponentInfo
{
    public override Type InstantiationType => typeof(CombatRobotCC);
}
