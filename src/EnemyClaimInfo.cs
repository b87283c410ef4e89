/*
 * Makes enemy claims instantiate as EnemyClaimCC.
 */
using System;

[Documentation("Thing that expands territory.", DocumentationAttribute.EInfoType.Building)]
public class EnemyClaimInfo : ClaimInfo
{
	public override Type InstantiationType => typeof(EnemyClaimCC);
}
