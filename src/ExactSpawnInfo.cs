/*
 * Map modifier data for placing spawns at exact coordinates: a newline-separated spawn list, a
 * translation added to every position, and a flag to suppress generic scenery and enemy camp
 * spawns.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Documentation("Size of the map.", DocumentationAttribute.EInfoType.MapModifier)]
public class ExactSpawnInfo : ComponentInfo
{
    [Documentation("Suppress scenery and enemy camp spawns.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool SuppressGenericSpawns = true;
    
    [Documentation("Translate content.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3 Translate = Vector3.zero;
    
    [Documentation("Newline-separated list of spawns.", DocumentationAttribute.EInfoType.Unspecified)]
    [NotNull]
    public string Spawns = "";
}
