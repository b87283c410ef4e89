/*
 * Sets up world map terrain. Init tunes the Perlin generator, then spawns sub-biomes through
 * GetTerrainType, which checks TerrainOverride first, so sub-biomes see the overrides they have
 * already placed.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class WorldMapIslandGenerator : MonoBehaviour {
    [Inject] [NotNull] private TerrainLevelAdjuster levelAdjuster;
    [Inject] [NotNull] private SubBiomeSpawner subBiomeSpawner;
    [NotNull] public PerlinNoiseGenerator terraingenerator;

    [NotNull]
    public string GetTerrainType([NotNull] MapInfo map, int x, int y) {
        var mapsizeInfo = map.CINN<MapSizeInfo>();
        if (subBiomeSpawner.TerrainOverride.ContainsKey((x, y)))
            return subBiomeSpawner.TerrainOverride[(x, y)].NN("terrain override " + x + " " + y);
        // Example: on a 128 map, x = 32 gives 0.25. The resulting category indexes FloorByHeight
        // of the terrain info covering that cell.
        var xNorm = (float) x / mapsizeInfo.Size;
        var yNorm = (float) y / mapsizeInfo.Size;
        var category = terraingenerator.EvaluateCategory(xNorm, yNorm);
        var tt = map.GetTerrainInfo(x, y).Item1.NN("terrainInfo").FloorByHeight[category];
        if (tt == null) throw new ArgumentNullException(nameof(tt));
        return tt;
    }

    public void Init([NotNull] MapInfo map, int randomseed) {
        // Must run first, because it fixes the seed, size and cutoffs that GetTerrainType reads.
        levelAdjuster.Process(terraingenerator, null, null, map, randomseed);
        subBiomeSpawner.CreateSubBiomes(map, (x, y) => GetTerrainType(map, x, y), (int) map.CI<MapSizeInfo>(), randomseed);
    }
}
