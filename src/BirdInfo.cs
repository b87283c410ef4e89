/*
 * Tunable values read by BirdCC: flight speed and height, how far away the next target may be, and
 * the distance at which a new target is picked.
 */
using System;
using UnityEngine;
using Zenject;

[Serializable]
[Documentation("Birds like the seagull automatically move between Water tiles.", DocumentationAttribute.EInfoType.Actor)]
public class BirdInfo : ComponentInfo
{
    public override Type InstantiationType => typeof(BirdCC);

    [Documentation("Speed in tiles per second.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Speed = 1f;

    [Documentation("Height above ground.", DocumentationAttribute.EInfoType.Unspecified)]
    public float Height = 3f;

    [Documentation("How far away can the next target be from the current position?", DocumentationAttribute.EInfoType.Unspecified)]
    public int NextTargetMaxDistance = 30;

    /// <summary>
    /// BirdCC compares this squared, so the default of 20 means a squared distance of 400.
    /// </summary>
    [Documentation("At what distance to the next target should it be recalculated?", DocumentationAttribute.EInfoType.Unspecified)]
    public float RecalculationThreshold = 20f;
}
