/*
 * Serializable map-modifier component whose Goods string lists comma-separated count*type entries
 * that MinimumGoodSystem keeps topped up.
 */
using JetBrains.Annotations;

[DocumentationAttribute("Minimum goods to ensure (tutorials).", DocumentationAttribute.EInfoType.MapModifier)]
[System.Serializable]
public class MinimumGoodInfo : ComponentInfo
{
	[DocumentationAttribute("List of goods, e.g. 5*log,5*minedrock.", DocumentationAttribute.EInfoType.Unspecified)]
	public string Goods;
}
