/*
 * Places spawnable map objects on candidate spawn points in two passes. The forced pass takes each
 * qualifying object type and makes a number of attempts scaled from map size and terrain share.
 * Each attempt spawns the type on a random point that passes its terrain, position and overlap
 * checks. The remaining pass visits each valid point once per terrain info and picks at most one
 * object by a weighted random draw from a per-floor table of spawn frequencies, keeping hostile
 * types away from the player spawn. Both passes hand the chosen point and type to the map spawner,
 * and the remaining pass reports progress through loading-phase signals.
 */
#nullable enable

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class GenericSpawner
{
    /// <summary>
    /// Clearance kept free around the ship, compared squared (100) against ExtGameObject.Dist2 in
    /// ValidSpawns.
    /// </summary>
    private const int blockrange = 10;

    [Inject] [NotNull] private MapInfo map;
    [Inject] [NotNull] protected MapSpawner mapSpawner;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private MapSizeInfo mapsizeInfo;
    [Inject] [NotNull] private Localization localization;
    [Inject] [NotNull] private TileEnumerator tileEnumerator;
    [Inject] [NotNull] private SignalBus signalBus;
    [Inject] [NotNull] private CampaignProgress campaignProgress;
    [Inject] [NotNull] private BuildabilityChecker buildabilityChecker;

    [NotNull]
    public IEnumerator GenerateForcedGenericSpawns([NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns)
    {
        if (mapGenerator == null) throw new System.ArgumentNullException(nameof(mapGenerator));
        if (spawns == null) throw new System.ArgumentNullException(nameof(spawns));

        // The tier is read once, so every type is filtered against the same campaign progress.
        int tier = campaignProgress.Tier;

        // A type takes part only if it is not marked PreventSpawn, has spawner info, is unlocked
        // at this tier and asks for a positive minimum.
        IEnumerable<ObjectType> spawnable = objectTypeRepo.All.Where(
                                                                     t => !t.baseInfo.PreventSpawn &&
                                                                         t.CI<SpawnerInfo>() != null &&
                                                                         tier >= t.CI<SpawnerInfo>()!.SpawnMinimumTier &&
                                                                         t.CI<SpawnerInfo>()!.SpawnMinimum > 0);
        var lst = new List<string>();

        foreach (ObjectType ot in spawnable)
        {
            SpawnerInfo spawnerInfo = ot.CI<SpawnerInfo>()!;
            float totalTerrain = map.TerrainOfTierAbove(spawnerInfo.SpawnMinimumTier);

            // Evaluated left to right: map size squared times SpawnMinimum, divided by the terrain
            // count, then multiplied by the terrain share for the type's minimum tier. For
            // example, size 100, minimum 2, 10 terrains and a share of 3 give 100*100*2/10*3 =
            // 6000 attempts, rounded up.
            int spawnAmount = Mathf.CeilToInt(
                                              mapsizeInfo * mapsizeInfo * spawnerInfo.SpawnMinimum /
                                              map.TerrainCount() * totalTerrain);

            // A positive exact number replaces the computed amount entirely.
            if (spawnerInfo.ExactSpawnNumber > 0) spawnAmount = spawnerInfo.ExactSpawnNumber;

            // Each failed attempt adds the type name again, so one name can appear several times
            // in the log.
            for (var i = 0; i < spawnAmount; i++)
                if (!FindSuitableSpotAndCreateIt(mapGenerator, spawns, ot, spawnerInfo))
                    lst.Add(ot.name);
        }

        // Logged even when nothing failed, in which case the list part is empty.
        Debug.Log("Failed generic forced spawns for " + lst.Cat(", ") + ".");
        
        // All the work runs inside the first MoveNext call, which then returns false, so a caller
        // stepping this sees no intermediate frames.
        yield break;
    }

    [NotNull]
    public IEnumerator GenerateRemainingGenericSpawns(
        [NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns)
    {
        // Every terrain info is processed synchronously, and the single yield comes only after all
        // of them are done.
        foreach (TerrainInfo terrainInfo in map.CIs<TerrainInfo>()) GenerateRemainingGenericSpawns(mapGenerator, spawns, terrainInfo);

        yield return null;
    }

    public void GenerateRemainingGenericSpawns(
        [NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns, [NotNull] TerrainInfo terrainInfo)
    {
        // spawnTable maps each floor name to per-type weights, and spawnSum maps the same names to
        // the range of the random roll.
        Dictionary<string, Dictionary<ObjectType, float>> spawnTable =
            CalculateSpawnTable(mapGenerator, out Dictionary<string, float>? spawnSum, terrainInfo);

        if (spawnSum == null) throw new System.NullReferenceException(nameof(spawnSum));

        // Types of the Enemy faction, used to veto spawns near the player spawn point.
        var hostileTypes =
            objectTypeRepo.All.Where(ot => ot.baseInfo.Faction == Faction.Enemy).ToList();

        // Filtered once, so progress is measured against the points actually visited.
        List<Vector2> validSpawns = ValidSpawns(spawns);

        {
            var i = 0;
            foreach (Vector2 v in validSpawns)
            {
                FindSuitableSpawnObjectAndCreateIt(mapGenerator, spawnTable, spawnSum, hostileTypes, v);
            
            
                i++;
                // Progress fires every 20 points and on the last one. For example, at point 40 of
                // 200 the text gets Mathf.Round(100*40/200) = 20.
                if (i % 20 == 0 || i == validSpawns.Count())
                    signalBus.Fire(
                                   new Signal.LoadingPhaseChanged(
                                                                  localization.Get(
                                                                                   "LoadingPhase.GenericSpawns",
                                                                                   Mathf.Round(
                                                                                               100f * i /
                                                                                               validSpawns.Count())
                                                                                      .ToString())));
            }
        }
    }

    [NotNull]
    protected List<Vector2> ValidSpawns([NotNull] List<Vector2> spawns)
    {
        // Keeps points that mapsizeInfo accepts and that lie farther than blockrange from the
        // ship. With no ship instance, only the first filter applies.
        return spawns.Where(mapsizeInfo.PointValid)
                     .Where(
                            p => ShipCC.instance == null ||
                                ExtGameObject.Dist2(ShipCC.instance.gameObject, p) >
                                blockrange * blockrange).ToList();
    }

    [NotNull]
    private Dictionary<string, Dictionary<ObjectType, float>> CalculateSpawnTable(
        [NotNull] MapGenerator mapGenerator, out Dictionary<string, float> spawnSum, [NotNull] TerrainInfo terrainInfo)
    {
        // Distinct is needed because ToDictionary throws if a floor name repeats in FloorByHeight.
        // Each floor gets a weight for every type not marked PreventSpawn. CalcSpawnFrequency
        // computes it from the floor's tile info, the generator's spawn modifiers and the current
        // tier, and types without spawner info get 0.
        Dictionary<string, Dictionary<ObjectType, float>> spawnTable = terrainInfo.FloorByHeight.Distinct()
                       .ToDictionary(tt => tt,
                                     tt => objectTypeRepo.All.Where(t => !t.baseInfo.PreventSpawn).ToDictionary(
                                                                                                                ot => ot,
                                                                                                                ot => ot
                                                                                                                  .NN(nameof(ot))
                                                                                                                  .CI<SpawnerInfo>()
                                                                                                                  ?.CalcSpawnFrequency(
                                                                                                                                       objectTypeRepo
                                                                                                                                          .Get(tt.NN(nameof(tt)))
                                                                                                                                          .tileInfo
                                                                                                                                          .NN(nameof(tt) +
                                                                                                                                               "'s terrain info"),
                                                                                                                                       mapGenerator
                                                                                                                                          .spawnmodifierinfo,
                                                                                                                                       campaignProgress
                                                                                                                                          .Tier) ??
                                                                         0f));

        // The floor of 1 means totals below 1 leave part of the roll empty: weights 0.2 and 0.3
        // give a range of 1, so rolls from 0.5 upward select nothing.
        spawnSum = terrainInfo.FloorByHeight.Distinct()
                              .ToDictionary(tt => tt,
                                            tt => Mathf.Max(
                                                            1,
                                                            spawnTable[tt.NN(nameof(tt))]
                                                               .NN(nameof(spawnTable))
                                                               .Values.Sum()));
        return spawnTable;
    }

    private void FindSuitableSpawnObjectAndCreateIt(
        [NotNull] MapGenerator mapGenerator, [NotNull] Dictionary<string, Dictionary<ObjectType, float>> spawnTable,
        [NotNull] Dictionary<string, float> spawnSum,
        [NotNull] IEnumerable<ObjectType> hostileTypes, Vector2 v)
    {
        string tt = mapGenerator.GetTerrainType(v);
        // The table holds only this terrain info's floors, so points whose terrain type is not
        // among them are skipped here.
        if (!spawnTable.ContainsKey(tt)) return;

        Dictionary<ObjectType, float>? candidates = spawnTable[tt];

        if (candidates == null) throw new System.ArgumentNullException(nameof(candidates));

        var s = 0f;
        // Roulette-wheel draw: r is scaled to the floor's spawnSum, and the first candidate whose
        // running total passes r wins.
        float r = Random.value * spawnSum[tt];

        // Dictionary enumeration order decides which type owns which slice of the range.
        foreach (KeyValuePair<ObjectType, float> candidate in candidates.AsEnumerable().NN("candidates"))
            if ((s += candidate.Value) > r && candidate.Key != null)
            {
                // If the winner may not spawn at the normalised position, the loop goes on. Later
                // candidates are then tried in turn while their running total stays above r.
                if (candidate.Key.spawnerInfo == null || candidate.Key.spawnerInfo.CanSpawnAtPosition(v / mapsizeInfo))
                {
                    // A hostile pick within MinimumHostileDistance of the player spawn ends the
                    // draw with no spawn, rather than trying further types.
                    if ((v - mapGenerator.playerspawnpoint).sqrMagnitude <
                        mapsizeInfo.MinimumHostileDistance * mapsizeInfo.MinimumHostileDistance &&
                        hostileTypes.Contains(candidate.Key)) break;
                    // At most one object is spawned per point.
                    mapSpawner.DoSpawn(v, candidate.Key);
                    return;
                }
            }
    }

    /// <summary>
    /// Used by the forced pass; it returns false when no shuffled point passes
    /// IsValidSpawnPointForThing.
    /// </summary>
    public bool FindSuitableSpotAndCreateIt(
        [NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns, [NotNull] ObjectType ot,
        [NotNull] SpawnerInfo spawnerInfo)
    {
        var foundspawn = spawns.Shuffle().FirstOrDefault(s => IsValidSpawnPointForThing(mapGenerator, spawnerInfo, ot, s));
        // FirstOrDefault yields the zero vector when nothing matches, so a zero result is read as
        // failure.
        if (foundspawn == default) return false;

        mapSpawner.DoSpawn(foundspawn, ot);
        return true;
    }

    private bool IsValidSpawnPointForThing(
        [NotNull] MapGenerator mapGenerator, [NotNull] SpawnerInfo spawnerInfo, [NotNull] ObjectType ot, Vector2 s)
    {
        // The terrain tile is checked first, then the position normalised by map size, then the
        // surrounding tiles.
        if (!spawnerInfo.CanSpawnOn(mapGenerator.GetTerrainTileInfo(s))) return false;
        if (!spawnerInfo.CanSpawnAtPosition(s / mapsizeInfo)) return false;

        // Unless the type may overlap other items, any occupied tile in the square of the type's
        // size around the point rejects it.
        if (!spawnerInfo.CanSpawnOnOtherItems &&
            tileEnumerator.TilesAroundSquare(s.x, s.y, ot.baseInfo.Size).Any(t => t.stuffOnTile.Any()))
            return false;

        return true;
    }
}
