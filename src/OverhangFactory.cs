/*
 * Places overhang objects along tile borders. CreateOverhangsForTiles visits every tile in
 * TileManager.tiles. For each OverhangRepo rule whose from-type matches the tile, it checks the
 * four neighbours and creates the rule's object on the tile, rotated toward each neighbour of the
 * to-type.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class OverhangFactory
{
	[Inject] [NotNull] private OverhangRepo overhangRepo;
	[Inject] [NotNull] private SimpleObjectCreator simpleObjectCreator;

	public void CreateOverhangsForTiles()
	{
		if (TileManager.tiles == null) throw new System.NullReferenceException(nameof(TileManager.tiles));
		var t = TileManager.tiles;
		var ii = t.GetUpperBound(0);
		var jj = t.GetUpperBound(1);
		for (var i = t.GetLowerBound(0); i <= ii; i++)
		{
			for (var j = t.GetLowerBound(1); j <= jj; j++)
			{
				var tile = t[i, j];
				CreateOverhangsForTile(tile);
			}
		}
	}

	private void CreateOverhangsForTile([NotNull] Tile t)
	{
		foreach (var i in overhangRepo.GetInfos())
		{
			if (t == null) continue;
			if (t.type != i.from) continue;
			// The null-conditional makes a missing neighbour count as no match. Rotations by side
			// are 270 below, 90 above, 0 left and 180 right.
			if (TileManager.Get(t.x, t.y - 1)?.type == i.to) CreateOverhang(i.type, t.x, t.y, 270);
			if (TileManager.Get(t.x, t.y + 1)?.type == i.to) CreateOverhang(i.type, t.x, t.y, 90);
			if (TileManager.Get(t.x - 1, t.y)?.type == i.to) CreateOverhang(i.type, t.x, t.y, 0);
			if (TileManager.Get(t.x + 1, t.y)?.type == i.to) CreateOverhang(i.type, t.x, t.y, 180);
		}
	}

	private void CreateOverhang([NotNull] ObjectType type, float x, float y, float rot)
	{
		// Height comes from the object type's model HeightOverride rather than from the tile.
		simpleObjectCreator.Create(type, x, y, type.modelInfo.HeightOverride, rot);
	}
}
