/*
 * Turns noise generators and map component infos into per-tile terrain types and spawned objects.
 * Initialize reads the map's modifiers, adjusts terrain levels and creates sub biomes.
 * GetTerrainType then answers per tile from sub-biome overrides, from the terrain noise or from a
 * fixed band table. GenerateObjects runs the spawners in a fixed order over one shared list of
 * spawn points, yielding between steps.
 */
#nullable enable
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Generates Map when it's ready. Specifically handles noisey maps.
/// </summary>
public class MapGenerator : AbstractMapGenerator
{
    /// <summary>
    /// The generic spawner measures hostile placements against this point.
    /// </summary>
    public Vector2 playerspawnpoint;

    [NotNull] public PerlinNoiseGenerator terraingenerator = null!;
    [NotNull] public PerlinNoiseGenerator difficultyzonegenerator = null!;
    [NotNull] public SpawnPointGenerator spawnpointgenerator = null!;
    [NotNull] public List<SpawnModifierInfo> spawnmodifierinfo = null!;

    [Inject] [NotNull] private GenericSpawner genericSpawner = null!;
    [Inject] [NotNull] private CustomSpawner customSpawner = null!;
    [Inject] [NotNull] private ExactSpawner exactSpawner = null!;
    [Inject] [NotNull] private EnemyCampSpawner enemyCampSpawner = null!;
    [Inject] [NotNull] private MapSizeInfo mapsizeInfo = null!;
    [Inject] [NotNull] private MapInfo map = null!;
    [Inject] [NotNull] private TerrainLevelAdjuster terrainLevelAdjuster = null!;
    [InjectOptional] [CanBeNull] private MapRevealer? mapRevealer;
    [InjectOptional] [CanBeNull] private SubBiomeSpawner? subBiomeSpawner;

    /// <summary>
    /// Set in Initialize; when true, terrain follows fixed bands along y, and level adjustment and
    /// sub biomes are skipped.
    /// </summary>
    private bool forceRainbow;

    public override string GetTerrainType(int x, int y)
    {
        // A sub-biome override wins over the noise for any tile it covers.
        if (subBiomeSpawner != null && subBiomeSpawner.TerrainOverride.ContainsKey((x, y)))
            return subBiomeSpawner.TerrainOverride[(x, y)].NN($"terrain override {x} {y}");

        // Tile coordinates are normalised to 0..1 by map size before the noise is sampled.
        float px = (float)x / mapsizeInfo.Size;
        float py = (float)y / mapsizeInfo.Size;
        int r = terraingenerator.EvaluateCategory(px, py);

        // Rainbow mode ignores the noise: py*17 picks one of 17 entries, so py 0.5 gives index 8
        // and category 3.
        if (forceRainbow)
            r = new[] { 0, 0, 1, 1, 1, 1, 2, 2, 3, 3, 3, 3, 3, 3, 3, 4, 4 }[Mathf.Clamp(
                                                                                        Mathf.FloorToInt(
                                                                                            py * 17), 0, 16)];

        // The category indexes FloorByHeight of the tile's terrain info, so that list must have an
        // entry for every category the generator can return.
        var tt = map.GetTerrainInfo(x, y).Item1.FloorByHeight[r];

        if (tt == null) throw new System.ArgumentNullException(nameof(tt));
        return tt;
    }

    public override void Initialize(int randomseed)
    {
        TerrainModifierInfo? terrainmodifierinfo = map.CI<TerrainModifierInfo>();
        forceRainbow            = terrainmodifierinfo is { ForceRainbow: true };

        // Replaced on each Initialize; the generic spawner reads it when building spawn tables.
        spawnmodifierinfo = map.CIs<SpawnModifierInfo>().ToList();

        if (!forceRainbow)
        {
            terrainLevelAdjuster.Process(
                                         terraingenerator, difficultyzonegenerator, spawnpointgenerator,
                                         map, randomseed);

            // GetTerrainType is passed as a delegate so sub biomes can read the noise-based
            // terrain.
            subBiomeSpawner?.CreateSubBiomes(map, GetTerrainType, map.CI<MapSizeInfo>(), randomseed);
        }
    }

    public override IEnumerator GenerateObjects()
    {
        IEnumerable<ExactSpawnInfo> exactspawns = map.CIs<ExactSpawnInfo>();

        // Any exact spawn with SuppressGenericSpawns skips every generated spawner, leaving only
        // the exact spawns.
        if (!exactspawns.Any(e => e.SuppressGenericSpawns))
        {
            // One set of points is shared by all the spawners below, which run in this order.
            List<Vector2> spawns = spawnpointgenerator.GetSpawns();

            // Each task is drained step by step, yielding a frame per step so loading spreads
            // across frames.
            IEnumerator taskcustomSpawner = customSpawner.GenerateCustomSpawns(this, spawns);

            while (taskcustomSpawner.MoveNext()) yield return null;

            IEnumerator taskenemyCampSpawner = enemyCampSpawner.GenerateEnemySpawns(this, spawns);

            while (taskenemyCampSpawner.MoveNext()) yield return null;

            IEnumerator taskgenericSpawner = genericSpawner.GenerateForcedGenericSpawns(this, spawns);

            while (taskgenericSpawner.MoveNext()) yield return null;

            IEnumerator taskgenericremSpawner = genericSpawner.GenerateRemainingGenericSpawns(this, spawns);

            while (taskgenericremSpawner.MoveNext()) yield return null;
            
            if (subBiomeSpawner != null)
            {
                IEnumerator tasksubBiomeSpawner = subBiomeSpawner.GenerateObjectSpawns();

                while (tasksubBiomeSpawner.MoveNext()) yield return null;
            }
        }

        // Exact spawns run whether or not generic spawns were suppressed.
        foreach (ExactSpawnInfo e in exactspawns) exactSpawner.Spawn(e);

        // Revealing needs both a RevealMapInfo on the map and an injected revealer.
        if (map.CI<RevealMapInfo>() != null) mapRevealer?.RevealMap();
    }
}
