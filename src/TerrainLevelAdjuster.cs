/*
 * Tunes a terrain generator until its map has no isolated walkable area. Each attempt shifts the
 * seed by the attempt number and copies seed and size to the optional difficulty and spawn point
 * generators. It then rebuilds the category cutoffs from averaged terrain frequencies and asks
 * TerrainChecker to validate. Once an attempt passes, it sets the spawn point frequency.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class TerrainLevelAdjuster {
    [Inject] [NotNull] private TerrainChecker terrainChecker;

    public void Process([NotNull] PerlinNoiseGenerator terraingenerator,
        [CanBeNull] PerlinNoiseGenerator difficultyzonegenerator, [CanBeNull] SpawnPointGenerator spawnpointgenerator,
        [NotNull] MapInfo map, int randomseed) {
        var terrainInfo = map.CINN<TerrainInfo>();
        var mapSize = map.CINN<MapSizeInfo>();
        var success = false;
        var tries = 0;
        Debug.Log("map = " + map.elements.Select(e => e.ToString()).Cat("\n"));
        while (!success) {
            // Attempts run with tries 0 through 1000, so the 1001st failure throws.
            if (tries > 1000)
                throw new Exception(
                    $"Map Generation not possible :( {terrainInfo.name} {mapSize.Size}");

            // With a fixed Seed, retries still differ because tries is added.
            terraingenerator.seed = (terrainInfo.Seed ?? randomseed) + tries;
            if (difficultyzonegenerator != null) difficultyzonegenerator.seed = terraingenerator.seed;
            terraingenerator.size = mapSize.Size;
            if (difficultyzonegenerator != null) difficultyzonegenerator.size = terraingenerator.size;
            if (spawnpointgenerator != null) spawnpointgenerator.size = terraingenerator.size;

            var frequencies = GetFrequencies(map);
            // Each modifier scales the six frequencies multiplicatively; two modifiers of 0.5 on
            // index 0 leave a quarter of it.
            foreach (var tmi in map.CIs<TerrainModifierInfo>())
            for (var i = 0; i < 6; i++)
                frequencies[i] *= tmi.TerrainFrequencyModifiers[i];

            terraingenerator.UpdateCutoffs(frequencies.Normalize().ToArray());
            success = terrainChecker.CheckForNoUnreachables(terraingenerator);
            tries++;
        }

        if (spawnpointgenerator != null)
            spawnpointgenerator.frequency =
                map.CIs<TerrainInfo>().Where(e => e != null).Average(e => e.SpawnDensity);
    }

    [NotNull]
    private float[] GetFrequencies([NotNull] MapInfo map) {
        var terrains = map.CIs<TerrainInfo>().ToList();
        // Index i holds the mean of TerrainFrequencies[i] over all non-null TerrainInfo entries.
        return ExtCollections.Times(6, i => terrains.Where(e => e != null).Average(e => e.TerrainFrequencies[i])).ToArray();
    }
}
