/*
 * Road type data: instances spawn as RoadCC and carry a relative speed bonus, default 0.2.
 */
using System;

[Documentation("A road.", DocumentationAttribute.EInfoType.Building)]
public class RoadInfo : BuildingInfo
{
	public override Type InstantiationType => typeof(RoadCC);

	/// <summary>
	/// Relative movement speed bonus.
	/// </summary>
	[Documentation("Relative movement speed bonus.", DocumentationAttribute.EInfoType.Unspecified)]
	public float SpeedBonus = 0.2f;
}
