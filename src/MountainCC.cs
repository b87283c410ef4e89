/*
 * Mountain scenery: MountainInfo creates a MountainCC, whose InjectFrom is empty and does not call
 * the base.
 */
using System;
using Zenject;

[Serializable]
[DocumentationAttribute("A mountain.",
	DocumentationAttribute.EInfoType.Scenery)]
public class MountainInfo : ComponentInfo
{
	public override Type InstantiationType => typeof(MountainCC);
}

[Serializable]
public class MountainCC : WorldObjectController<MountainInfo>
{
	public override void InjectFrom(InjectionFastPath injectionFastPath) {}
}
