/*
 * Player claim that blocks deconstruction of the last claim: DeconstuctableObject returns null
 * while playerClaims holds one claim or fewer.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class PlayerClaimCC : ClaimCC, IDeconstructable
{
	[Inject, NotNull, ItemNotNull] private List<PlayerClaimCC> playerClaims;
	
	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		playerClaims = injectionFastPath.playerClaims;
	}

	public override GameObject DeconstuctableObject()
	{
		if (playerClaims.Count <= 1)
		{
			return null;
		}

		return base.DeconstuctableObject();
	}
}
