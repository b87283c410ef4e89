using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public partial class BorderController {
	/// <summary>
	/// Of the claims whose range covers the tile, the lowest ClaimPriority wins and then the
	/// nearest; null when no claim reaches the tile.
	/// </summary>
	[CanBeNull]
	private ClaimCC GetClaimOfTile([NotNull] Tile tile, [NotNull, ItemNotNull] List<ClaimCC> claims) {
		return claims.Where(c => c != null && TileInRangeOfClaim(tile, c))
			.OrderBy(ClaimPriority)
			.ThenBy(c => tile.Dist2(c))
			.FirstOrDefault();
	}

	/// <summary>
	/// One particle effect on every visible tile won, tinted through the claim's type.
	/// </summary>
	private void _CreateExpansionParticles([NotNull] ClaimCC center, [NotNull] IEnumerable<Tile> diff) {
		if (center == null) return;
		foreach (var tile in diff.Where(t => t != null && t.visible).ToList()) {
			signalBus.Fire(new Signal.ParticleColorEvent("ClaimExpansion",
				new Vector3(tile.x, tile.type.ChildHeight, tile.y), Quaternion.identity, center.GetObjectType()));
		}
	}
}
