/*
 * Places each CustomSpawnInfo found in the map's elements at a point taken from a shared candidate
 * list. At that point it spawns the entry's objects and its enemies, plus the colonists when the
 * entry is the main player spawn. GenerateCustomSpawns is a coroutine that runs ExecuteCustomSpawn
 * for each entry and then fires a loading-progress signal. Chosen points are removed from the
 * caller's spawns list and recorded in usedSpawns, so each later entry takes the valid point
 * farthest from earlier ones, and any later stage sees only the leftover points. SetupColonists
 * sets mapGenerator.playerspawnpoint, which EnemyCampSpawner measures camp distances from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

[Bind]
public class CustomSpawner
{
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private MapSpawner mapSpawner;
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private SignalBus signalBus;
    [Inject, NotNull] private MapInfo map;
    [Inject, NotNull] private GlobalInfo globalInfo;

    [Inject, NotNull] private MapSizeInfo mapSize;

    [Inject, NotNull] private ActorDirectController actorDirectController;
    [Inject, NotNull] private FactionUtil factionUtil;

    [NotNull]
    public IEnumerator GenerateCustomSpawns(
        [NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns
    )
    {
        if (mapGenerator == null) throw new ArgumentNullException(nameof(mapGenerator));
        if (spawns == null) throw new ArgumentNullException(nameof(spawns));

        // Materialized once, so Count stays fixed for the progress percentage.
        var customSpawnInfo = map.elements.OfType<CustomSpawnInfo>().ToList();
        List<Vector2> usedSpawns = new List<Vector2>();

        var i = 0;
        foreach (var spawn in customSpawnInfo)
        {
            try
            {
                ExecuteCustomSpawn(mapGenerator, spawns, spawn, usedSpawns);
            }
            catch (Exception e)
            {
                // Rethrowing ends the coroutine, so entries after the failing one are never
                // spawned; the wrapper adds the entry's name.
                throw new Exception("Error GenerateCustomSpawns " + spawn.name, e);
            }

            ++i;
            // The progress value is i out of Count as a rounded whole percent; with 3 entries the
            // signals read 33, 67 and 100.
            signalBus.Fire(
                new Signal.LoadingPhaseChanged(
                    localization.Get("LoadingPhase.ExplicitSpawns",
                        Mathf.Round(100f * i / customSpawnInfo.Count).ToString()
                    )
                )
            );
            // Yields one frame after every second entry; with 5 entries it yields after the 2nd
            // and the 4th, and the 5th finishes without a yield.
            if (i % 2 == 0)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Returns the squared distance to the nearest used point. With none used it returns minus the
    /// distance from the origin, so the descending sort picks the point nearest the origin first:
    /// (1,0) gives -1 and beats (3,4), which gives -5.
    /// </summary>
    private static float NearestUsedSpawnDistance2(
        Vector2 p, [NotNull] List<Vector2> usedSpawns
    )
    {
        if (usedSpawns.Count == 0) return -p.magnitude;
        return usedSpawns.Select(s => (p - s).sqrMagnitude).OrderBy(s => s).FirstOrDefault();
    }

    private Vector2 FindSpawnPoint(
        [NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns, [NotNull] List<Vector2> usedSpawns,
        [NotNull] CustomSpawnInfo spawn
    )
    {
        // Keeps points that are valid map points on tiles this entry accepts, then takes the one
        // farthest from every used point; when nothing passes, FirstOrDefault gives Vector2.zero,
        // which the caller reads as none found.
        return spawns
            .Where(mapSize.PointValid)
            .Where(v => spawn.CanSpawnOn(mapGenerator.GetTerrainTileInfo(v)))
            .OrderByDescending(v => NearestUsedSpawnDistance2(v, usedSpawns))
            .FirstOrDefault();
    }

    private void ExecuteCustomSpawn(
        [NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns, [NotNull] CustomSpawnInfo spawn,
        [NotNull] List<Vector2> usedSpawns
    )
    {
        var spawnpoint = FindSpawnPoint(mapGenerator, spawns, usedSpawns, spawn);

        if (spawnpoint == Vector2.zero)
        {
            Debug.LogWarning(
                "No spawnpoint found for " + spawn.name +
                " - " + spawn.ToSpawn);
            // The fallback takes any remaining point, ignoring tile and validity rules; if that is
            // zero too, the entry spawns nothing.
            spawnpoint = spawns.RandomOrDefault();

            if (spawnpoint == Vector2.zero)
            {
                Debug.LogWarning("No spawnpoint left.");
                return;
            }
        }

        // remove spawnpoint from list
        spawns.Remove(spawnpoint);
        // Recording the point pushes later entries away from it, and removing it above stops two
        // entries sharing a point.
        usedSpawns.Add(spawnpoint);

        // spawn the stuff
        var StuffSpawned = new List<GameObject>();

        // Everything spawned for this entry, colonists included, is collected so the recruiting
        // flags below can see it.
        if (spawn.MainPlayerSpawn)
        {
            SetupColonists(mapGenerator, spawnpoint, StuffSpawned);
        }

        foreach (
            var objectType in
            Util.ParseRecipeString(spawn.ToSpawn).Select(objectTypeRepo.Get)
        )
        {
            StuffSpawned.AddRange(mapSpawner.DoSpawn(spawnpoint,
                objectType,
                spawn.Faction));
        }

        // Enemies share the entry's point but always take Faction.Enemy, whatever spawn.Faction
        // is.
        foreach (
            var objectType in
            Util.ParseRecipeString(spawn.EnemySpawn).Select(objectTypeRepo.Get)
        )
        {
            StuffSpawned.AddRange(mapSpawner.DoSpawn(spawnpoint,
                objectType,
                Faction.Enemy
            ));
        }

        InitializeRecruitingFlags(StuffSpawned);
    }

    private void SetupColonists(
        [NotNull] MapGenerator mapGenerator, Vector2 spawnpoint,
        [NotNull] List<GameObject> StuffSpawned
    )
    {
        mapGenerator.playerspawnpoint = spawnpoint;

        foreach (var serializableActorData in globalInfo.GetColonists())
        {
            if (serializableActorData.type == null) continue;
            var es = mapSpawner.DoSpawn(
                spawnpoint, objectTypeRepo.Get(serializableActorData.type), Faction.Player, false, true
            );
            StuffSpawned.AddRange(es);
            // Each colonist's saved data is applied to the first object DoSpawn returned for its
            // type; entries with no type are skipped above.
            serializableActorData.Apply(es.First().NN("ret first"));
        }

        if (map != null)
        {
            // Override cargo colonists are added as player faction with no saved data applied.
            foreach (var overrideCargoInfo in map.CIs<OverrideCargoInfo>())
            {
                foreach (var item in Util.ParseRecipeString(overrideCargoInfo.Colonists))
                {
                    var es = mapSpawner.DoSpawn(
                        spawnpoint, objectTypeRepo.Get(item), Faction.Player, false
                    );
                    StuffSpawned.AddRange(es);
                }
            }
        }

        // Levels go to every Player-faction actor that factionUtil returns at this moment, not
        // only those just spawned; with two OverrideCargoInfo elements both amounts are added.
        foreach (var overrideCargoInfo in map.CIs<OverrideCargoInfo>())
        {
            if (overrideCargoInfo.AddXPLevels > 0)
            {
                foreach (var actorCC in factionUtil.All(Faction.Player))
                {
                    actorCC.workSystem.levels.AddToAllLevels(overrideCargoInfo.AddXPLevels);
                }
            }
        }
    }

    /// <summary>
    /// Each RecruitingCC gets its own new list of the non-enemy actors from this entry's batch, and
    /// those actors are set idle; with two flags every actor is set idle twice.
    /// </summary>
    private void InitializeRecruitingFlags([NotNull] List<GameObject> stuffSpawned)
    {
        foreach (var res in stuffSpawned.SelectComponents<RecruitingCC>())
        {
            var l = new List<ActorCC>();
            l.AddRange(
                stuffSpawned.SelectComponents<ActorCC>()
                    .Where(a => a != null && a.faction != Faction.Enemy)
            );

            foreach (var value in l)
            {
                actorDirectController.SetIdle(value, true);
            }

            res.InitLists(l);
        }
    }
}
