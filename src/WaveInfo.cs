/*
 * Serializable map-modifier component describing an enemy wave: its arrival time in seconds and
 * what to spawn. Its documentation marks it as not active.
 */
using JetBrains.Annotations;
using UnityEngine;

[DocumentationAttribute("An enemy wave. [not active]", DocumentationAttribute.EInfoType.MapModifier)]
[System.Serializable]
public class WaveInfo : ComponentInfo
{
	[DocumentationAttribute("When does wave arrive in s.", DocumentationAttribute.EInfoType.Unspecified)]
	public float Time;
	[CheckInjection]
	[DocumentationAttribute("What to spawn.", DocumentationAttribute.EInfoType.Unspecified)]
	[NotNull]
	public string ToSpawn;
}
