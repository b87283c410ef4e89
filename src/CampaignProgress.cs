/*
 * Works out which campaign tier the player has reached and how far they are through it, from the
 * map's terrain and the islands visited on the world map. Both values are computed lazily: the
 * Tier and ProgressInTier getters call CalcProgress the first time. SetTier or
 * CalculateProgressInTier can also fill them directly, and doing so marks them as computed.
 * TierComplete checks separately whether half of a tier's islands have been visited.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
[UsedImplicitly]
public class CampaignProgress {
    
    [InjectOptional] private MapInfo mapInfo;
    [Inject][NotNull] private GlobalInfo globalInfo;
    [Inject][NotNull] private ProductionTargetCalculator productionTargetCalculator;
    private int tier;

    public int Tier {
        get {
            if (!calculated) { CalcProgress(); }
            return tier;
        }
    }
    
    private float progressInTier;

    public float ProgressInTier {
        get {
            if (!calculated) { CalcProgress(); }
            return progressInTier;
        }
    }

    private bool calculated;

    public void CalcProgress() {
        calculated = true;
        if (mapInfo != null) {
            var terrainInfo = mapInfo.CIs<TerrainInfo>().OrderByDescending(t => t.Tier).FirstOrDefault();
            tier = terrainInfo?.Tier ?? 1;
            // Fallback progress used when no world map or terrain is available to refine it.
            progressInTier = 0.333f;
            var worldMap = globalInfo.worldMap;
            // When a world map and terrain are available, the call below replaces both values,
            // including tier.
            if (worldMap!=null && terrainInfo!=null) { CalculateProgressInTier(worldMap, terrainInfo); }
        } else {
            tier = 1;
            progressInTier = 0;
        }
    }

    public void CalculateProgressInTier([NotNull] WorldMap worldMap, [NotNull] TerrainInfo terrain) {
        calculated = true;
        var isles = worldMap.islands.Where(i => i.terrain != null && i.terrain.Contains(terrain.name)).ToList();
        // Each island weighs its Size squared, shared among its terrains: an island of size 4 with
        // 2 terrains adds 16 / 2 = 8.
        var total = isles.Sum(i => i.Size() * i.Size() / i.terrain.NN("i.terrain").Length);
        var islands = isles.Where(i=>i.visited).ToList();
        var prg = islands.Sum(i => i.Size() * i.Size() / i.terrain.NN("i.terrain").Length);
        // The tier becomes the highest tier among visited islands, or 1 if none have been visited.
        if (islands.Any()) { tier = islands.Max(i => i.tier);
        }else { tier = 1;
        }

        progressInTier = Mathf.Clamp01((float) prg / total);
        // With no matching islands, 0 / 0 gives NaN, which is replaced by one third.
        if (float.IsNaN(progressInTier)) { progressInTier = 1f / 3f; }

        Debug.Log($"tier = {tier}, total = {total}, visited = {prg}, progressInTier = {progressInTier}");
    }

    public void SetTier(int i, float progress = 1f) {
        calculated = true;
        tier = i;
        progressInTier = progress;
    }

    public bool TierComplete(int _tier) {
        return HalfIslandsOfTierVisited(_tier);
    }

    private bool HalfIslandsOfTierVisited(int __tier) {
        if (globalInfo.worldMap == null) {
            Debug.LogException(new Exception("globalInfo.worldMap = null"));
            // A missing world map is logged and treated as a completed tier.
            return true;
        }

        var count = globalInfo.worldMap.islands.Count(i => i.tier == __tier);
        var countVisited = globalInfo.worldMap.islands.Count(i => i.tier == __tier && i.visited);
        // Integer halving rounds down: 5 islands need 2 visited, and a tier with no islands counts
        // as complete.
        return countVisited >= count / 2;
    }
}
