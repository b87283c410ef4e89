/*
 * Decides whether a tile may hold a farm or grove: it must be walkable, player-owned, zonable for
 * plants and fertile, and any plant on it must match the tree flag.
 */
using JetBrains.Annotations;

[Bind(Bind.From.New, Bind.As.Single)]
public class FarmBuildabilityChecker
{
	public bool TileValid([NotNull] Tile t, bool tree)
	{
		return t.type.Walkable &&
			t.faction == Faction.Player &&
			t.CanPlaceZoneAllowPlants &&
			t.IsFertile &&
			(t.plant == null || t.plant.type.IsTree == tree);
	}
}
