/*
 * Places sub-biome patches on a generated map in two passes. CreateSubBiomes seeds Unity's shared
 * random generator, picks how many patches each sub-biome gets, finds a spread-out center for each
 * and writes replacement terrain into TerrainOverride. It also queues each patch's cells with that
 * patch's object recipe in ObjectSpawns. GenerateObjectSpawns runs later as a coroutine, once
 * tiles exist in TileManager, and places the queued objects one patch per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

[Bind(Bind.From.New, Bind.As.Single)]
public class SubBiomeSpawner {
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private BuildabilityChecker buildabilityChecker;
    [Inject] [NotNull] private ObjectFactory objectFactory;
    [Inject] [NotNull] private BuildUtil buildUtil;

    /// <summary>
    /// Maps a cell to its replacement terrain name. A cell is written at most once, because later
    /// patches skip cells already present.
    /// </summary>
    [NotNull] public Dictionary<(int, int), string> TerrainOverride = new Dictionary<(int, int), string>();

    [NotNull] private List<(List<(int, int)>, string)> ObjectSpawns = new List<(List<(int, int)>, string)>();

    public void CreateSubBiomes([NotNull] MapInfo map, [NotNull] Func<int, int, string> terrainGen, int mapsizeInfo,
        int randomSeed) {
        TerrainOverride.Clear();
        ObjectSpawns.Clear();
        var centerList = new List<(int, int)>();
        Random.InitState(randomSeed);

        // Clearing happens before this early exit, so a suppressed map ends with no overrides and
        // no queued spawns.
        if (map.CIs<ExactSpawnInfo>().Any(e => e.SuppressGenericSpawns)) return;

        foreach (var biomeInfo in map.CIs<SubBiomeInfo>()) {
            // Example: frequencies 0.001 to 0.003 and a random value of 0.5 give 0.002. Two
            // TerrainInfo entries halve that to 0.001, and a 64 map gives 0.001 * 4096, which
            // rounds to 4 patches unless MinSpawns is higher.
            var biomeSize = Random.value * (biomeInfo.MaxFrequency - biomeInfo.MinFrequency) + biomeInfo.MinFrequency;
            biomeSize /= map.CIs<TerrainInfo>().Count();
            var spawnNum = Mathf.Max(biomeInfo.MinSpawns, Mathf.RoundToInt(biomeSize * mapsizeInfo * mapsizeInfo));
            for (var i = 0; i < spawnNum; i++) CreateSubBiome(centerList, terrainGen, biomeInfo, mapsizeInfo);
        }
    }

    private void CreateSubBiome([NotNull] List<(int, int)> centerList, [NotNull] Func<int, int, string> terrainGen,
        [NotNull] SubBiomeInfo biomeInfo, int mapsizeInfo) {
        var addedCells = new List<(int, int)>();
        var cpos = FindSubBiomeCenter(centerList, biomeInfo, terrainGen, mapsizeInfo);
        // (0,0) is FindSubBiomeCenter's not-found marker; the patch is still queued below, with no
        // cells.
        if (cpos != (0,0)) {
            var recipe = Util.ParseRecipeString(biomeInfo.TerrainToSpawn);
            // Candidates are cells of the SpawnOn terrain in a 21 by 21 window. Sorting by
            // distance plus five times Perlin noise gives a roughly round patch with ragged edges,
            // and the i-th nearest cell gets the i-th recipe entry.
            var toFill = PositionsAround(cpos, mapsizeInfo).Where(p => terrainGen(p.Item1, p.Item2) == biomeInfo.SpawnOn)
                .OrderBy(p => Mathf.PerlinNoise(p.Item1 / 5f, p.Item2 / 5f) * 5 +
                              Mathf.Sqrt((p.Item1 - cpos.Item1) * (p.Item1 - cpos.Item1) + (p.Item2 - cpos.Item2) *
                                  (p.Item2 - cpos.Item2)))
                .Take(recipe.Count()).ToList();
            var num = Mathf.Min(recipe.Count(), toFill.Count());
            for (var i = 0; i < num; i++) {
                var pos = toFill.ElementAt(i);
                if (!TerrainOverride.ContainsKey(pos)) {
                    // The cell is claimed for objects even if its recipe entry is null, prevented
                    // or rejected below.
                    addedCells.Add(pos);
                    var terrain = recipe.ElementAt(i);
                    if (terrain == null) continue;
                    var objectType = objectTypeRepo.Get(terrain);
                    if (objectType.baseInfo.PreventSpawn) continue;
                    // Non-walkable terrain needs a walkable 4-neighbour, judged with the overrides
                    // written so far, so cell order within the patch matters.
                    if (objectType.tileInfo.NN("tileInfo").Walkable ||
                        Walkable(pos.Item1 - 1, pos.Item2, terrainGen) ||
                        Walkable(pos.Item1 + 1, pos.Item2, terrainGen) ||
                        Walkable(pos.Item1, pos.Item2 - 1, terrainGen) ||
                        Walkable(pos.Item1, pos.Item2 + 1, terrainGen))
                        TerrainOverride.Add(pos, terrain);
                }
            }
        } else Debug.LogWarning("No position found for sub biome " + biomeInfo.name);

        ObjectSpawns.Add((addedCells, biomeInfo.ObjectsToSpawn));
    }

    private bool Walkable(int x, int y, [NotNull] Func<int, int, string> terrainGen) {
        var terrainType = terrainGen(x, y);
        if (TerrainOverride.ContainsKey((x, y)))
            terrainType = TerrainOverride[(x, y)].NN("?");
        return objectTypeRepo.Get(terrainType).tileInfo.NN("?").Walkable;
    }

    [NotNull]
    private IEnumerable<(int, int)> PositionsAround((int, int) cpos, int mapsizeInfo) {
        for (var x = cpos.Item1 - 10; x <= cpos.Item1 + 10; x++)
        for (var y = cpos.Item2 - 10; y <= cpos.Item2 + 10; y++)
            if (x >= 0 && y >= 0 && x < mapsizeInfo && y < mapsizeInfo)
                yield return (x, y);
    }

    private (int, int) FindSubBiomeCenter([NotNull] List<(int, int)> centerList, [NotNull] SubBiomeInfo biomeInfo,
        [NotNull] Func<int, int, string> terrainGen, int mapsizeInfo) {
        var num = 0;
        var candidates = new List<(int, int)>();
        // Takes 300 random samples and keeps only those on SpawnOn terrain, so rare terrain can
        // leave no candidate.
        while (num++ < 300) {
            var x = Mathf.FloorToInt(Random.value * mapsizeInfo);
            var y = Mathf.FloorToInt(Random.value * mapsizeInfo);
            if (terrainGen(x, y) == biomeInfo.SpawnOn) candidates.Add((x, y));
        }

        // With earlier centers present, this picks the candidate whose nearest center is farthest
        // by squared distance. If that branch has no candidates, FirstOrDefault gives (0,0).
        var center = centerList.Any()
            ? candidates.OrderByDescending(c => centerList.Min(b =>
                    (b.Item1 - c.Item1) * (b.Item1 - c.Item1) + (b.Item2 - c.Item2) * (b.Item2 - c.Item2)))
                .FirstOrDefault()
            : candidates.RandomOrDefault();
        if (center != (0,0)) {
            centerList.Add(center);
            return center;
        }

        return (0, 0);
    }

    [NotNull]
    public IEnumerator GenerateObjectSpawns() {
        foreach (var (posList, objectString) in ObjectSpawns) {
            var tiles = posList.Select(e => TileManager.Get(e.Item1, e.Item2)).Where(t => t != null && t.type.Walkable)
                .ToList();
            var objects = Util.ParseRecipeString(objectString);

            foreach (var typename in objects) {
                var type = objectTypeRepo.Get(typename);
                if (type.baseInfo.PreventSpawn) continue;
                if (type.modelInfo.DoNotSpawn) continue;

                var tile = tiles.Where(t => buildabilityChecker.CanBuild(type, t)).RandomOrDefault();
                // Spawners that do not require walkable ground instead take the first buildable
                // tile among all the patch's cells, in claim order.
                if (type.spawnerInfo != null && !type.spawnerInfo.RequireWalkable)
                    tile = posList.Select(e => TileManager.Get(e.Item1, e.Item2))
                        .FirstOrDefault(t => buildabilityChecker.CanBuild(type, t));
                if (tile == null) continue;
                // Removing the used tile keeps later objects of this patch off it.
                tiles.Remove(tile);
                var rot = UnityEngine.Random.Range(0, 4) * 90;
                var actualPos = buildUtil.ToActualPosition(tile, Quaternion.Euler(0, rot, 0), type);
                var obj = objectFactory.Create(type, actualPos.x, actualPos.z, null, 0, rot);
                if (obj.GetComponent<PlantCC>() != null) obj.GetComponent<PlantCC>().Grow(100);
            }

            yield return null;
        }
    }
}
