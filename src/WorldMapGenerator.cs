using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Builds the campaign's world map on first request and keeps it in GlobalInfo (a loaded save
/// brings its own): GlobalInfo.IslandCount islands, three to a column, on the terrain modifiers in tier
/// order, so island 0, the start, lies on the easiest terrain.
/// </summary>
public class WorldMapGenerator : MonoBehaviour
{
    [Inject] [NotNull] private GlobalInfo globalInfo;
    [Inject] [NotNull] private MapModifierRepo mapModifierRepo;
    [Inject] [NotNull] private DiContainer diContainer;

    [NotNull] public string sizeModifier = "MapSizeNormal";

    [NotNull]
    public WorldMap GetWorldMap()
    {
        if (globalInfo.worldMap != null) return globalInfo.worldMap;

        var worldMap = diContainer.Instantiate<WorldMap>();
        var terrains = mapModifierRepo.TerrainModifiers
            .OrderBy(t => t.CI<TerrainInfo>()?.Tier ?? 0)
            .ThenBy(t => t.name)
            .ToList();
        // globalInfo.IslandCount islands (the campaign size), three to a column; the terrains share them out in tier order.
        for (var num = 0; num < globalInfo.IslandCount; num++)
        {
            var island = diContainer.Instantiate<Island>();
            island.Init(num, new Vector2(num / 3, num % 3), new[] {terrains[num * terrains.Count / globalInfo.IslandCount].name}, sizeModifier);
            worldMap.islands.Add(island);
        }

        worldMap.GenerateIslandLinks();
        globalInfo.worldMap = worldMap;
        return worldMap;
    }
}
