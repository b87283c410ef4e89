/*
 * Builds MapInfo objects from scenarios. CreateFromScenario merges the info elements of every
 * named map modifier into a fresh map and fixes a seed. The other methods either choose or create
 * a scenario and pass it through, or return a map that already exists.
 * CreateGlobalOrSkirmishOrTestMap prefers a saved game, then a preset map, then a fixed test
 * scenario.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

using Random = UnityEngine.Random;

[Bind(Bind.From.New)]
public class MapInfoDispatcher
{
    [Inject, NotNull]
    private MapModifierRepo mapModifierRepo;
    [Inject, NotNull] 
    private ScenarioCreator scenarioCreator;
    [Inject, NotNull]
    private ScenarioRepo scenarioRepo;
    [InjectOptional, CanBeNull]
    private GlobalInfo globalInfo;
    
    [NotNull]
    public MapInfo CreateFromScenario([NotNull] ScenarioInfo scenarioInfo, bool log = true)
    {
        if (scenarioInfo == null) throw new ArgumentNullException(nameof(scenarioInfo));
        
        var mapinfo = new MapInfo("<map>", "<map>");

        foreach (var modifier in scenarioInfo.Modifiers)
        {
            // Null entries and the RecruitPigs modifier contribute nothing.
            if (modifier == null || modifier.Equals("RecruitPigs")) continue;

            try
            {
                // Modifier elements are appended in list order. A modifier that fails to load is
                // logged and left out, and the map is still built.
                mapinfo.elements.AddRange(mapModifierRepo.Get(modifier).elements);
            }
            catch (Exception e)
            {
                Debug.LogException(new Exception("Error loading modifier " + modifier, e));
            }
        }

        mapinfo.MapSeed = scenarioInfo.MapSeed;
        // A seed of 0 means none was set, so a random one in 0..100000 is drawn.
        if (mapinfo.MapSeed == 0)
            mapinfo.MapSeed = Mathf.RoundToInt(100000.0f*Random.value);
        
        return mapinfo;
    }

    [NotNull]
    public MapInfo CreateGlobalOrSkirmishOrTestMap()
    {
        if (globalInfo?.filename != null)
        {
            var map = globalInfo.DeserializeGameState().map.NN("?").map;
            // Every map returned by this method must carry a MapSizeInfo, otherwise an
            // ArgumentException is thrown.
            if (map.CI<MapSizeInfo>() == null)
                throw new ArgumentException("No MapSizeInfo in file " + globalInfo?.filename);
            return map;
        }

        if (globalInfo?.MapToLoad != null)
        {
            if (globalInfo.MapToLoad.CI<MapSizeInfo>() == null)
                throw new ArgumentException("No MapSizeInfo in globalInfo?.MapToLoad");
            return globalInfo.MapToLoad;
        }
        
        string modifiers = "TerrainGrassland,SpawnSettlers,MapSizeNormal,MapGoalHappy,SpawnEnemyCampsNormal";
        var sinfo = scenarioCreator.CreateFromModifierString(modifiers);
        sinfo = scenarioRepo.Get("MockupTier1");

        var testMap = CreateFromScenario(sinfo);
        if (testMap.CI<MapSizeInfo>() == null)
            throw new ArgumentException("No MapSizeInfo in scenario " + sinfo.name);
        return testMap;
    }

    public (MapInfo mapinfo, ScenarioInfo scenarioInfo) CreateFromRandom([NotNull] string[] terrain, [NotNull] string sizemodifier, int num)
    {
        // For num below 1, the shape, resources, enemy camps and goal are fixed to flat, basic,
        // none and earn money. Otherwise null is passed for those four.
        var sinfo = scenarioCreator.CreateRandom(terrain, sizemodifier, 
            (num < 1) ? "TerrainShapeFlat" : null, (num < 1) ? "ResourcesBasic" : null, 
            (num < 1) ? "SpawnEnemyCampsNone" : null, (num < 1) ? "MapGoalEarnMoney" : null); 
        
        return (CreateFromScenario(sinfo), sinfo);
    }

    [NotNull]
    public MapInfo CreateEmptyMap()
    {
        // Builds the map from just the tiny size and grassland modifiers.
        var scenarioInfo = scenarioCreator.CreateFromModifierString("MapSizeTiny,TerrainGrassland");
        return CreateFromScenario(scenarioInfo, false);
    }
}
