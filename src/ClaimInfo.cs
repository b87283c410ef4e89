using JetBrains.Annotations;
using System;
using UnityEngine;

/**
 * Contains all (safed) information about a claim object. Uses InstantiationType property to tell
 * the sub-system which class to instantiate.
 **/

[DocumentationAttribute("Thing that expands territory.", DocumentationAttribute.EInfoType.Building)]
public class ClaimInfo : BuildingInfo
{
	[Documentation("Range of influence.", DocumentationAttribute.EInfoType.Unspecified)]
	public int ClaimRange;

	/// <summary>
	/// When set, GuessColor skips the nearest-claim lookup and always uses color 0.
	/// </summary>
	[Documentation("Choose random color.", DocumentationAttribute.EInfoType.Unspecified)]
	public bool IsOutpost;

	[NotNull]
	[CheckInjection]
	[Documentation("Type of the border markers.", DocumentationAttribute.EInfoType.Unspecified)]
	public string BorderMarkerPrefab;

	/// <summary>
	/// Lower values win when claims compete, so a claim with priority 1 overrides one with the
	/// default of 5.
	/// </summary>
	[Documentation("Claims with lower priority override claims with higher priority;",
		DocumentationAttribute.EInfoType.Unspecified)]
	public int ClaimPriority = 5;

	/// <summary>
	/// The sub-system instantiates ClaimCC for this info type.
	/// </summary>
	public override Type InstantiationType => typeof(ClaimCC);
}
