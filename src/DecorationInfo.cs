using System;
using Zenject;

/**
 * Contains all (saved) information about a decoration object. Uses InstantiationType property to tell
 * the sub-system which class to instantiate. Holds information about the range of effect the object has.
 **/

[DocumentationAttribute("A decoration object.",
	DocumentationAttribute.EInfoType.Building)]
public class DecorationInfo : BuildingInfo
{
	/// <summary>
	/// Effective radius in tile units. Comparisons use squared distance, so the default of 8 means
	/// Dist2 below 64.
	/// </summary>
	[Documentation("Range of effect value of the object.",
		DocumentationAttribute.EInfoType.Unspecified)]
	public float Range = 8.0f;

	public override Type InstantiationType => typeof(DecorationCC);
}
