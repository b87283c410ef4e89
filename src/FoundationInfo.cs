/*
 * Holds data-only settings for foundation tiles: whether they make ground fertile and which tile
 * type they are treated as afterwards.
 */
using JetBrains.Annotations;
using System;
using Zenject;

[Serializable]
[Documentation(DocumentationAttribute.EInfoType.Building, "Info for foundations (make a tile buildable).")]
public class FoundationInfo : ComponentInfo
{
	[Documentation(DocumentationAttribute.EInfoType.Unspecified, "Makes ground fertile.")]
	public bool MakesGroundFertile;

	[Documentation(DocumentationAttribute.EInfoType.Unspecified,
		"Treat the tile like this afterwards (map tile type → new type) (for farms).")]
	public string NewType;
}
