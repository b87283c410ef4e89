using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

/// <summary>
/// Shared single instance that answers range queries over all registered decorations.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class DecorationEvaluator
{
	[Inject, NotNull, ItemNotNull] private List<DecorationCC> decorations;

	// True if at least one decoration is effective on the given tile.
	public bool HasDecoration([NotNull] Tile tile)
	{
		// Strict comparison, so a tile at exactly Range distance is not covered.
		return decorations.Any(d => d.Dist2(tile) < d.type.Range * d.type.Range);
	}

	// True if at least one decoration is effective on the given actor.
	public bool HasDecoration([NotNull] Component actor)
	{
		return decorations.Any(d => d.Dist2(actor) < d.type.Range * d.type.Range);
	}
}
