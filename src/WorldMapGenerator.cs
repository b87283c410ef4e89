using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Builds the campaign's world map on first request and keeps it in GlobalInfo (a loaded save
/// brings its own): one column of islands per terrain modifier, in tier order, so island 0, the
/// start, lies on the easiest terrain.
/// </summary>
public class WorldMapGenerator : MonoBehaviour
{
    [Inject] [NotNull] private GlobalInfo globalInfo;
    [Inject] [NotNull] private MapModifierRepo mapModifierRepo;
    [Inject] [NotNull] private DiContainer diContainer;

    public int islandsPerTerrain = 3;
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
        var num = 0;
        for (var column = 0; column < terrains.Count; column++)
        {
            for (var row = 0; row < islandsPerTerrain; row++)
            {
                var island = diContainer.Instantiate<Island>();
                island.Init(num++, new Vector2(column, row), new[] {terrains[column].name}, sizeModifier);
                worldMap.islands.Add(island);
            }
        }

        worldMap.GenerateIslandLinks();
        globalInfo.worldMap = worldMap;
        return worldMap;
    }
}
