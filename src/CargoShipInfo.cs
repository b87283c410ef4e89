/*
 * Settings for cargo ship behaviour: speed, relative cargo height and number of cargo spots, with
 * CargoShipCC as the component type to create.
 */
using System;

[Serializable]
[Documentation("Cargo ship behavior.", DocumentationAttribute.EInfoType.Vehicle)]
public class CargoShipInfo : ComponentInfo
{
		public override Type InstantiationType => typeof(CargoShipCC);

		[Documentation("Speed of the ship.", DocumentationAttribute.EInfoType.Unspecified)]
		public float Speed = 1.0f;

		[Documentation("Relative height of the cargo.", DocumentationAttribute.EInfoType.Unspecified)]
		public float CargoHeight = 2.0f / 3;

		[Documentation("Number of cargo spots.", DocumentationAttribute.EInfoType.Unspecified)]
		public int CargoAmount = 8;
}
