#region

using System;
using Object = UnityEngine.Object;

#endregion

/// <summary>
/// Serializable info for objects mined by buildings; it adds no fields.
/// </summary>
[Serializable]
[Documentation("Things that can be mined by buildings, e.g. oil wells", DocumentationAttribute.EInfoType.Scenery)]
public class NaturalResourceInfo : ComponentInfo {
}
