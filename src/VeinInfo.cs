/*
 * Vein scenery type data whose instances spawn as VeinCC.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("A vein.", DocumentationAttribute.EInfoType.Scenery)]
[UsedImplicitly]
public class VeinInfo : ComponentInfo
{
	public override Type InstantiationType => typeof(VeinCC);
}
