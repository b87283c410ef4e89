/*
 * Holds the tunable data for a locomotive type, namely acceleration, deceleration, top speed,
 * price and the name of its wagon type, and makes the object system create a LocomotiveCC for it.
 * The documentation attributes describe each field together with its unit.
 */
using System;
using Zenject;

[Serializable]
[DocumentationAttribute("A locomotive for a train.", DocumentationAttribute.EInfoType.Vehicle)]
public class LocomotiveInfo : ComponentInfo
{
	[DocumentationAttribute("Deceleration force of the locomotive in t/s².", DocumentationAttribute.EInfoType.Unspecified)]
	public float Deacceleration;

	[DocumentationAttribute("Acceleration force of the locomotive in t/s².", DocumentationAttribute.EInfoType.Unspecified)]
	public float Acceleration;

	[DocumentationAttribute("Maximum speed of the train in t/s.", DocumentationAttribute.EInfoType.Unspecified)]
	public float MaxSpeed;

	[DocumentationAttribute("Price of the train.", DocumentationAttribute.EInfoType.Unspecified)]
	public int Price;

	public override Type InstantiationType
	{
		get
		{
			return typeof(LocomotiveCC);
		}
	}

	/// <summary>
	/// Defaults to TrainWagon unless the loaded data sets another name.
	/// </summary>
	[DocumentationAttribute("The type of the wagon that belongs to this locomotive.", DocumentationAttribute.EInfoType.Unspecified)]
	public string WagonType = "TrainWagon";
}
