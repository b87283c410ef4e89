/*
 * Makes player claims instantiate as PlayerClaimCC.
 */
using System;
using JetBrains.Annotations;

[Documentation("Thing that expands territory.", DocumentationAttribute.EInfoType.Building)]
[UsedImplicitly]
public class PlayerClaimInfo : ClaimInfo
{
	public override Type InstantiationType => typeof(PlayerClaimCC);
}
