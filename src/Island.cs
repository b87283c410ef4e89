/*
 * Models one island of the campaign map and how it survives Unity serialization. Init creates a
 * fresh island by generating a random map and scenario, then records the map's elements as
 * modifiers and its highest terrain tier. Only the island number, distinct modifier names and
 * linked island numbers are written out. After deserialization the scenario and map are rebuilt
 * from those names. Links are resolved separately by DeserializeLinks, once every island exists.
 * CanBeReached combines visited neighbours, the island's own visited flag and tier completion to
 * decide whether the player may travel there.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

/// <summary>
/// Represents an island in the campaign map.
/// </summary>
[Serializable]
public class Island : ISerializationCallbackReceiver
{
    [Inject]
    [NotNull]
    private DiContainer diContainer;
#pragma warning disable 649
    [Inject]
    [NotNull]
    private ProductionTargetCalculator productionTargetCalculator;
#pragma warning restore 649

    [InjectOptional]
    [CanBeNull]
    private CampaignProgress campaignProgress;

    public int num;
    public string name;
    public string[] terrain;
    public string sizemodifier;
    public Vector2 position;
    public int seed;
    public int tier; //the tier of difficulty the island is on

    public bool visited = false;

    
    [NotNull] [ItemNotNull] public List<ComponentInfo> modifiers = new List<ComponentInfo>();
    [NonSerialized] [NotNull] [ItemNotNull] public List<Island> linkedIslands = new List<Island>();
    private MapInfo map = null;
    [NotNull] public ScenarioInfo scenarioInfo;

    /// <summary>
    /// OnBeforeSerialize writes these three fields and OnAfterDeserialize reads them; the scenario,
    /// map and links are rebuilt from them.
    /// </summary>
    [SerializeField] public List<string> _modifiers = null;
    [SerializeField] private List<int> _linkedIslands = null;
    [SerializeField] private int _num = 0;

    public int Size()
    {
        // Uses the first MapSizeInfo among the modifiers; an island without one counts as size 1.
        var msi = modifiers.OfType<MapSizeInfo>().FirstOrDefault();

        return msi?.Size ?? 1;
    }

    public void Init(int __num, Vector2 pos, [NotNull] string[] _terrain, [NotNull] string _sizemodifier)
    {
        num = __num;
        terrain = _terrain;
        position = pos;
        sizemodifier = _sizemodifier;
        // Random.value lies between 0 and 1, so the seed is an integer from 0 to 10000.
        seed = Mathf.RoundToInt(10000 * UnityEngine.Random.value);

        var dispatcher = diContainer.Instantiate<MapInfoDispatcher>();

        var (mapInfo, sci) = dispatcher.CreateFromRandom(terrain, sizemodifier, num);

        map = mapInfo;

        if (map == null)
        {
            throw new NullReferenceException("map");
        }

        // Tier is the highest Tier among the map's terrain infos. A map with none makes Max throw
        // here, whereas InitLoad falls back to 1.
        tier = map.CIs<TerrainInfo>().Max(e => e.Tier);

        if (sci == null)
        {
            throw new NullReferenceException("scen");
        }

        scenarioInfo = sci;
        modifiers.Clear();
        // Modifiers mirror the map's non-null elements; OnBeforeSerialize saves them by name.
        modifiers.AddRange(map.elements.Where(e => e != null));
    }

    private void InitLoad(int __num, Vector2 pos, [NotNull] string[] _terrain, [NotNull] string _sizemodifier, [NotNull] IEnumerable<string> __modifiers)
    {
        num = __num;
        terrain = _terrain;
        position = pos;
        sizemodifier = _sizemodifier;

        // Rebuilds the scenario from the saved modifier names joined by commas, then derives the
        // map from that scenario instead of generating a random one.
        scenarioInfo = diContainer.Instantiate<ScenarioCreator>().CreateFromModifierString(__modifiers.Cat(","));
        map = diContainer.Instantiate<MapInfoDispatcher>().CreateFromScenario(scenarioInfo, true);

        var tis = map.CIs<TerrainInfo>();
        if (!tis.Any())
        {
            Debug.LogException(new Exception("No terrain infos."));
        }

        tier = tis.Any() ? tis.Max(e => e.Tier) : 1;

        modifiers.Clear();
        modifiers.AddRange(map.elements.Where(e => e != null));
    }

    [NotNull]
    public MapInfo CreateMap()
    {
        if (map == null)
        {
            throw new NullReferenceException(nameof(map));
        }

        return map;
    }

    /// <summary>
    /// Returns true if this island is linked to a visited island (or is the starting island), has not been visited yet and the previous tier is complete.
    /// </summary>
    public bool CanBeReached()
    {
        // Any island other than number 0 needs at least one visited neighbour; otherwise
        // reachability rests only on the fog-of-war override.
        if (!linkedIslands.Any(i => i.visited) && num != 0) //no connection to the ship
        {
            return WorldMapFogOfWarRevealer.Override;
        }

        // Without an injected CampaignProgress the tier check passes. For example, a tier 2 island
        // also needs TierComplete(1).
        if (visited || !(campaignProgress?.TierComplete(tier - 1) ?? true)) //already visited or the last tier is not complete
        {
            return WorldMapFogOfWarRevealer.Override;
        }

        return true;
    }

    public void OnBeforeSerialize()
    {
        _num = num;
        // Distinct keeps one entry per name, so two modifiers sharing a name are restored as one.
        _modifiers = modifiers.Select(m => m.name).Distinct().ToList();
        _linkedIslands = linkedIslands.Select(i => i.num).ToList();
    }

    public void OnAfterDeserialize()
    {
        // Inject runs first because InitLoad instantiates through diContainer. If no modifier
        // names were saved, map stays null and CreateMap throws.
        this.Inject();

        if (_modifiers != null)
        {
            InitLoad(_num, position, terrain, sizemodifier ?? "MapSizeNormal", _modifiers);
        }
        //_linkedIslands is resolved later (see DeserializeLinks)
    }

    public void DeserializeLinks([NotNull] IEnumerable<Island> islands)
    {
        try
        {
            // Each saved number must match exactly one island, and Single throws on zero or
            // several matches. The catch only logs, leaving linkedIslands unchanged.
            linkedIslands = _linkedIslands.Select(i => islands.Single(ii => ii?.num == i)).ToList();
        }
        catch (Exception e)
        {
            foreach (var island in islands)
            {
                Debug.Log($"island.num = {island.num}");
            }

            foreach (var lisland in _linkedIslands)
            {
                Debug.Log($"lisland = {lisland}");
            }

            Debug.Log($"islands.Count() = {islands.Count()}");
            Debug.Log($"_linkedIslands.Count() = {_linkedIslands.Count()}");

            Console.WriteLine(e);
        }
    }
}
