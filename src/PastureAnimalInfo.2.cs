/*
 * Settings for PastureAnimalCC: the name of the object the animal drops and the seconds between
 * drops; an empty Yield makes YieldAnimal create nothing.
 */
using System;

[Serializable]
[Documentation("Animal which can be caugt in a pasture.", DocumentationAttribute.EInfoType.Critter)]
public class PastureAnimalInfo : ComponentInfo {

	public override Type InstantiationType => typeof(PastureAnimalCC);

	[Documentation("Object dropped by this animal.", DocumentationAttribute.EInfoType.Unspecified)]
	public string Yield;

	[Documentation("Seconds until it drops another object.", DocumentationAttribute.EInfoType.Unspecified)]
	public float YieldInterval = 100;

}
