/*
 * Controller for vein scenery; injection takes no dependencies.
 */
using System;

[Serializable]
public class VeinCC : WorldObjectController<VeinInfo>
{
	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
	}
}
