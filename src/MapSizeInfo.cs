/*
 * Serializable map-modifier component holding the side length of a square map and the minimum
 * spawn distance for enemies. It also offers a bounds test for points on the map.
 */
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;

[DocumentationAttribute("Size of the map.", DocumentationAttribute.EInfoType.MapModifier)]
[System.Serializable]
public class MapSizeInfo : ComponentInfo
{
	[DocumentationAttribute("Size of the map (one dimension).", DocumentationAttribute.EInfoType.Unspecified)]
	public int Size;

	[DocumentationAttribute("How far away from the player can enemies spawn (minimum distance)?", DocumentationAttribute.EInfoType.Unspecified)]
	public int MinimumHostileDistance;

	public bool PointValid(Vector2 v)
	{
		return PointValid(v.x, v.y);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[Pure]
	public bool PointValid(float x, float y)
	{
		// The range is half-open. With Size 64, x = 63.9 is valid and x = 64 is not.
		return x >= 0 && y >= 0 && x < Size && y < Size;
	}

	/// <summary>
	/// Lets a MapSizeInfo stand in for its side length. A null argument throws on the Size access.
	/// </summary>
	public static implicit operator int([NotNull]MapSizeInfo msi)
	{
		return msi.Size;
	}
}
