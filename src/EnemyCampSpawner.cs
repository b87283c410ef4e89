/*
 * Spawns the number of enemy camps given by MapDifficultySettings on points from the shared
 * candidate list, scaling each camp's strength by its distance from the player spawn.
 * GenerateEnemySpawns first picks all the points greedily, each the valid point farthest from
 * those picked before, then sorts them nearest-first so strength rises from difficultyMin toward
 * difficultyMax. ExecuteEnemySpawn picks a random camp fitting the tile and spawns its objects, an
 * enemy mix that EnemyCombination builds against a strength budget, and neutral captives. It then
 * gives the enemies and captives to each EnemyClaimCC. One camp is spawned per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

[Bind]
public class EnemyCampSpawner
{
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private MapSpawner mapSpawner;

    [Inject] [NotNull] private ActorDirectController actorDirectController;
    [Inject] [NotNull] private MapSizeInfo mapSize;
    [Inject] [NotNull] private MapDifficultySettings difficultySettings;
    [Inject] [NotNull] private EnemyCampRepo enemyCampRepo;

    [NotNull]
    public IEnumerator GenerateEnemySpawns(
        [NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns
    )
    {
        if (mapGenerator == null) throw new ArgumentNullException(nameof(mapGenerator));
        if (spawns == null) throw new ArgumentNullException(nameof(spawns));
        var numSpawns = difficultySettings.NumberOfSpawns();
        Debug.Log($"Generating {numSpawns} enemy camps.");
        List<Vector2> usedSpawns = new List<Vector2>();

        // Select calls GetSpawnPoint once per camp, in order, and each call removes its point from
        // spawns; OrderBy buffers all the points before sorting.
        var spawnPoints = Enumerable.Range(0, numSpawns)
            .Select(e => GetSpawnPoint(mapGenerator, spawns, usedSpawns))
            .OrderBy(e => DistanceFromPlayerSpawn(e, mapGenerator))
            .ToList();
        
        Debug.Log($"difficultySettings.difficultyMin = {difficultySettings.difficultyMin}");
        Debug.Log($"numSpawns = {numSpawns}");

        for (var i = 0; i < numSpawns; ++i)
        {
            try
            {
                // Interpolates by i/numSpawns: with min 100, max 150 and 4 camps the values are
                // 100, 112.5, 125 and 137.5, so difficultyMax itself is never used.
                var difficulty =
                    difficultySettings.difficultyMin +
                    (difficultySettings.difficultyMax - difficultySettings.difficultyMin) *
                    ((float) i / numSpawns);
                ExecuteEnemySpawn(spawnPoints[i], difficulty);
            }
            catch (Exception e)
            {
                throw new Exception($"Error GenerateCustomSpawns {i}/{numSpawns}", e);
            }

            // One frame per camp.
            yield return null;
        }
    }

    private static float NearestUsedSpawnDistance2(
        Vector2 p, [NotNull] List<Vector2> usedSpawns
    )
    {
        if (usedSpawns.Count == 0) return -p.magnitude;
        return usedSpawns.Select(s => (p - s).sqrMagnitude).OrderBy(s => s).FirstOrDefault();
    }

    private Vector2 FindSpawnPoint(
        [NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns, [NotNull] List<Vector2> usedSpawns
    )
    {
        // A point must be a valid map point, lie beyond MinimumHostileDistance from the player
        // spawn and pass ValidTile; the survivor farthest from the used points wins.
        return spawns
            .Where(mapSize.PointValid)
            .Where(v => FarEnoughFromPlayerSpawn(v, mapGenerator))
            .Where(ValidTile)
            .OrderByDescending(v => NearestUsedSpawnDistance2(v, usedSpawns))
            .FirstOrDefault();
    }

    private bool ValidTile(Vector2 arg)
    {
        var tile = TileManager.Get(arg.x, arg.y);
        if (tile == null) return false;
        // The tile must exist, have Level 2 or more, be accepted by some camp and have an empty
        // SpawnOnTop.
        return tile.type.Level >= 2 && ValidTerrain(tile.type) && string.IsNullOrEmpty(tile.type.SpawnOnTop);
    }

    /// <summary>
    /// playerspawnpoint is set by CustomSpawner.SetupColonists, so this filter measures from the
    /// colonists only when that has run first.
    /// </summary>
    private bool FarEnoughFromPlayerSpawn(Vector2 arg, [NotNull] MapGenerator mapGenerator) =>
        (mapGenerator.playerspawnpoint - arg).magnitude > mapSize.MinimumHostileDistance;

    private float DistanceFromPlayerSpawn(Vector2 arg, [NotNull] MapGenerator mapGenerator) =>
        (mapGenerator.playerspawnpoint - arg).magnitude;

    private Vector2 GetSpawnPoint(
        [NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns, [NotNull] List<Vector2> usedSpawns
    )
    {
        var spawnpoint = FindSpawnPoint(mapGenerator, spawns, usedSpawns);

        // Only a warning is logged; the zero point still goes through the steps below and is
        // returned as this camp's point.
        if (spawnpoint == Vector2.zero)
        {
            Debug.LogWarning(new Exception("No spawnpoint found."));
        }

        // remove spawnpoint from list
        spawns.Remove(spawnpoint);
        usedSpawns.Add(spawnpoint);
        return spawnpoint;
    }

    private bool ValidTerrain([NotNull] TileInfo tileInfo)
    {
        if (enemyCampRepo.Any(e => e != null && e.CanSpawnOn(tileInfo)))
            return true;
        return false;
    }

    /// <summary>
    /// Caps how many enemies EnemyCombination adds to one camp.
    /// </summary>
    private int maxEnemyCount = 6;

    private void ExecuteEnemySpawn(
        Vector2 spawnpoint, float difficulty
    )
    {
        var tile = TileManager.Get(spawnpoint.x, spawnpoint.y);
        // Returns without spawning when there is no tile or no fitting camp, so that index's
        // difficulty goes unused.
        if (tile == null) return;

        var enemyCamp = enemyCampRepo
            .Where(e => e != null && e.CanSpawnOn(tile.type))
            .RandomOrDefault();

        if (enemyCamp == null) return;

        // spawn the stuff
        var StuffSpawned = new List<GameObject>();
        // Types that are not found or that carry PreventSpawn are skipped.
        foreach (
            var objectType in
            Util.ParseRecipeString(enemyCamp.ToSpawn)
                .Select(objectTypeRepo.Get)
                .Where(t => t != null && !t.baseInfo.PreventSpawn)
        )
        {
            StuffSpawned.AddRange(mapSpawner.DoSpawn(spawnpoint,
                objectType,
                Faction.Enemy
            ));
        }

        // This sequence is lazy, so objectTypeRepo.Get runs again each time it is enumerated.
        IEnumerable<ObjectType> enemyEnemyTypes =
            enemyCamp.EnemySpawn
                .Split(',')
                .Select(objectTypeRepo.Get);
        if (!enemyEnemyTypes.Any())
        {
            // Thrown as an ArgumentException, which the caller wraps with the camp's index.
            throw new ArgumentException($"No enemy types in camp ${enemyCamp.name}.");
        }

        foreach (
            var objectType in
            EnemyCombination(enemyEnemyTypes, difficulty)
                .Where(t => t != null && !t.baseInfo.PreventSpawn)
        )
        {
            StuffSpawned.AddRange(mapSpawner.DoSpawn(spawnpoint,
                objectType,
                Faction.Enemy
            ));
        }

        var friendlySpawns = new List<GameObject>();
        if (!string.IsNullOrEmpty(enemyCamp.FriendlySpawn))
        {
            foreach (
                var objectType in
                Util.ParseRecipeString(enemyCamp.FriendlySpawn)
                    .Select(objectTypeRepo.Get)
            )
            {
                var stuffSpawned = mapSpawner.DoSpawn(spawnpoint,
                    objectType,
                    Faction.Player
                );

                // Captives are kept out of StuffSpawned, so they never count as the camp's
                // enemies.
                foreach (var actorCC in stuffSpawned.Where(e => e != null)
                    .Select(e => e.GetComponent<ActorCC>()).Where(e => e != null))
                {
                    actorCC.SetFaction(Faction.Neutral);
                    actorDirectController.SetIdle(actorCC, true);
                }

                friendlySpawns.AddRange(stuffSpawned);
            }
        }

        InitializeEnemyFlags(StuffSpawned, friendlySpawns);
    }

    [NotNull]
    private IEnumerable<ObjectType> EnemyCombination(
        [NotNull] IEnumerable<ObjectType> enemyTypes, float desiredDifficulty
    )
    {
        // Makes up to 30 random draws, adding a draw only while the running strength stays within
        // the budget. Example: budget 10 with every enemy worth 4 gives 4, then 8; a draw reaching
        // 12 is skipped, so the camp gets 2 enemies.
        var currentDifficulty = 0f;
        var ets = new List<ObjectType>();
        for (var i = 0; i < 30; ++i)
        {
            var nextEnemy = enemyTypes.RandomOrDefault();

            if (nextEnemy == null) throw new NullReferenceException(nameof(nextEnemy));
            if (nextEnemy.actorInfo == null) throw new NullReferenceException(nameof(nextEnemy.actorInfo));
            var es = EstimatedStrength(
                nextEnemy.actorInfo.UnarmedMeleeAttack, nextEnemy.CINN<HitpointInfo>().MaxHitpoints
            );
            var newDifficulty = currentDifficulty + es;
            // The first draw is always accepted, even over budget, so each camp gets at least one
            // enemy.
            if (newDifficulty <= desiredDifficulty || !ets.Any())
            {
                // Stops once six enemies are held, before a seventh is added.
                if (ets.Count() >= maxEnemyCount)
                {
                    Debug.LogWarning(
                        $"Aborting enemy spawn because too many enemies exist: {ets.Count()}/{maxEnemyCount}, {currentDifficulty}/{desiredDifficulty}.");
                    break;
                }

                ets.Add(nextEnemy);
                currentDifficulty = newDifficulty;
            }
        }

        return ets;
    }

    public static float EstimatedStrength(float attack, float hitpoints)
    {
        // Attack times hitpoints over 100, with hitpoints counted as at least 50: attack 10 and 30
        // hitpoints give 5, while 200 hitpoints give 20.
        return attack * Mathf.Max(50, hitpoints) / 100;
    }

    private void InitializeEnemyFlags([NotNull] List<GameObject> stuffSpawned,
        [NotNull] List<GameObject> friendlySpawns)
    {
        // Each EnemyClaimCC gets this camp's enemy actors and all of its captives.
        foreach (var res in stuffSpawned.SelectComponents<EnemyClaimCC>())
        {
            var l = new List<ActorCC>();
            l.AddRange(
                stuffSpawned.SelectComponents<ActorCC>()
                    .Where(a => a != null && a.faction == Faction.Enemy)
            );

            var f = new List<ActorCC>();
            f.AddRange(
                friendlySpawns.SelectComponents<ActorCC>()
                    .Where(a => a != null)
            );
            res.InitLists(l, f);
        }
    }
}
