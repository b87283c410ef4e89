/*
 * Marker modifier with no fields; its presence alone requests a revealed map.
 */
using System;

[Serializable]
[Documentation("Reveal entire map.", DocumentationAttribute.EInfoType.MapModifier)]
public class RevealMapInfo : ComponentInfo
{
}
