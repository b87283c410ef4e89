using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Documentation("Building specific information. Relevant for workshops etc. as well.", DocumentationAttribute.EInfoType.Building)]
public abstract class BuildingInfo : ComponentInfo
{
	/// <summary>
	/// Can it be placed on top of other buildings?
	/// </summary>
	[Documentation("Can it be placed on top of other buildings?", DocumentationAttribute.EInfoType.Unspecified)]
	public bool CanOverlap;

	/// <summary>
	/// Matrix of where colonists can go and what they should avoid. 0=no penalty, 9=avoid; separated by newline and ,
	/// </summary>
	[Documentation("Matrix of where colonists can go and what they should avoid. 0=no penalty, 9=avoid; separated by newline and ,", DocumentationAttribute.EInfoType.Unspecified)]
	public string ObstacleMap;

	/// <summary>
	/// SettlerInteractionSpots are where your colonists go to, for example, sit on a table.
	/// The format is X,Y,Z and then rotation X,Y,Z - Multiple spots are separated by ;
	/// </summary>
	[Documentation("SettlerInteractionSpots are where your colonists go to, for example, sit on a table. The format is X,Y,Z and then rotation X,Y,Z - Multiple spots are separated by ;", DocumentationAttribute.EInfoType.Unspecified)]
	public PositionAndRotation[] SettlerInteractionSpots;

	private ObstacleMap _ProcessedObstacleMap;

	/***
* <summary>Under which category in the build menu it will show up.</summary>
*/
	[NotNull]
	[Documentation("Under which category in the build menu it will show up.", DocumentationAttribute.EInfoType.Unspecified)]
	public string Category = "None";

	/***
	* <summary>Position where the up indication arrow is supposed to be.</summary>
	*/
	[Documentation("Draw an up indication arrow when building?", DocumentationAttribute.EInfoType.Unspecified)]
	public Vector3 UpIndicationArrow = Vector3.zero;

	/***
	* <summary>Position where the down indication arrow is supposed to be.</summary>
	*/
	[Documentation("Draw a down indication arrow when building?", DocumentationAttribute.EInfoType.Unspecified)]
	public Vector3 DownIndicationArrow = Vector3.zero;

	/// <summary>
	/// Position where the warning flag is placed
	/// </summary>
	[Documentation("Position where the warning flag is placed", DocumentationAttribute.EInfoType.Unspecified)]
	public Vector3 WarningFlagPosition = new Vector3(-1.5f, 0.0f, -1.5f);

	/// <summary>
	/// Parsed once and cached; later calls return the same map even if a different type is passed.
	/// </summary>
	[CanBeNull]
	public ObstacleMap ProcessedObstacleMap([NotNull] ObjectType type)
	{
		if (type == null)
			throw new ArgumentNullException(nameof(type));
		// A null or empty map string means no obstacle map, and nothing is cached.
		if (string.IsNullOrEmpty(ObstacleMap))
			return null;
		if (_ProcessedObstacleMap == null)
		{
			_ProcessedObstacleMap = new ObstacleMap(ObstacleMap, this, type);
		}

		return _ProcessedObstacleMap;
	}
}
