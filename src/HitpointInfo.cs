/*
 * Per-type hit point settings: the maximum at full health and the hit points regained per second
 * while sleeping. Objects using these settings get a HitpointCC component.
 */
using System;
using JetBrains.Annotations;
using Zenject;
using Random = UnityEngine.Random;

[Serializable]
[Documentation("Things with hitpoints can get hurt and die.", DocumentationAttribute.EInfoType.Actor)]
public class HitpointInfo : ComponentInfo
{
    [Documentation("HP when at full health.", DocumentationAttribute.EInfoType.Unspecified)] public int MaxHitpoints = 50;
    [Documentation("Regeneration while sleeping in hp/s", DocumentationAttribute.EInfoType.Unspecified)]
    public int RegenPerSecond = 1;

    public override Type InstantiationType => typeof(HitpointCC);
}
