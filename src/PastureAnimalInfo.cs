/*
 * Serializable pasture animal settings: taming difficulty, a single yielded object type and the
 * yield interval. Objects with this info are instantiated as PastureAnimalCC.
 */
#region

using System;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

#endregion

[Serializable]
[Documentation("Pasture animal (lives on pasture).", DocumentationAttribute.EInfoType.Actor)]
public class PastureAnimalInfo : ComponentInfo {
    [Documentation("How hard is it to tame this animal.")]
    public float TamingDifficulty=1;
    [Documentation("What can be yielded from this animal? Single object type.")]
    public string Yield;
    [Documentation("How long does it take until this animal can be milked etc.?")]
    public float YieldInterval = 120;
    public override Type InstantiationType => typeof(PastureAnimalCC);
}
