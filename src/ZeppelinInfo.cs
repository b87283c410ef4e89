/*
 * Configures zeppelins with the controller type to instantiate, plus resistance, acceleration and
 * travel altitude. ZeppelinBehaviorFunctions adds that altitude above its targets while flying
 * between points.
 */
using System;

[Documentation("Adds a zeppelin controller.", DocumentationAttribute.EInfoType.Vehicle)]
[Serializable]
public class ZeppelinInfo : ComponentInfo
{
	public override Type InstantiationType => typeof(ZeppelinCC);
	[Documentation("Wind resistance.", DocumentationAttribute.EInfoType.Unspecified)] public float Resistance = 1.0f;

	[Documentation("Acceleration in t/m².", DocumentationAttribute.EInfoType.Unspecified)] public float Acceleration = 1.0f;

	[Documentation("Travel altitude.", DocumentationAttribute.EInfoType.Unspecified)] public float Altitude = 1.0f;
}
