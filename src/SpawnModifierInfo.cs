/*
 * Serializable map-modifier component listing per-type spawn multipliers as comma-separated
 * name*factor pairs. It is empty by default.
 */
using JetBrains.Annotations;
using UnityEngine;

[DocumentationAttribute("Modify spawning amounts.", DocumentationAttribute.EInfoType.MapModifier)]
[System.Serializable]
public class SpawnModifierInfo : ComponentInfo
{
	[DocumentationAttribute("List of modifications, e.g. Tree*1.5,Rock*1.75", DocumentationAttribute.EInfoType.Unspecified)]
	[NotNull]
	public string SpawnModifiers = "";
}
