/*
 * Empty serializable map-modifier component; it carries meaning only by being present on a map.
 */
using JetBrains.Annotations;

[DocumentationAttribute("Disable recommendations (usually for tutorials).", DocumentationAttribute.EInfoType.MapModifier)]
[System.Serializable]
public class DisableRecommendations : ComponentInfo
{
}
