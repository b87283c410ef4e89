/*
 * Holds the per-type settings of a carriage vehicle: InstantiationType returns typeof(CarriageCC),
 * tying these values to that controller type, and the public fields are serialized so each
 * carriage type can keep its own speed, turning rate and carry point.
 */
using System;
using UnityEngine;

[Documentation("Adds a carriage controller: a vehicle that drives goods between carriage stations.", DocumentationAttribute.EInfoType.Vehicle)]
[Serializable]
public class CarriageInfo : ComponentInfo
{
	public override Type InstantiationType => typeof(CarriageCC);

	[Documentation("Speed off-road (roads add their bonus).", DocumentationAttribute.EInfoType.Unspecified)] public float Speed = 1.0f;

	[Documentation("Turning speed in degrees per second.", DocumentationAttribute.EInfoType.Unspecified)] public float RotationSpeed = 360.0f;

	/// <summary>
	/// Local position of the carried item on the carriage.
	/// </summary>
	[Documentation("Position of the carried item.", DocumentationAttribute.EInfoType.Unspecified)] public Vector3 CarryPosition = new Vector3(0, 0.5f, 0);
}
