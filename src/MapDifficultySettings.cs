/*
 * Turns the map's DifficultyInfo and campaign progress into the camp count and strength range that
 * EnemyCampSpawner uses. Every value is computed on each read, and without a DifficultyInfo the
 * density and strengths are zero.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class MapDifficultySettings
{
    [Inject] [NotNull] private MapSizeInfo mapSizeInfo;

    [Inject] [NotNull] private MapInfo map;
    [Inject] [NotNull] private CampaignProgress campaignProgress;

    /// <summary>
    /// Example: Tier 1 with no progress gives 2, and Tier 2 halfway gives 4^1.5 × 2 = 16.
    /// </summary>
    private float RelativeEnemyStrength => Mathf.Pow(4f, campaignProgress.Tier + campaignProgress.ProgressInTier - 1) * 2;
    public float difficultyMax => difficultyMin * 1.5f;
    public float difficultyMin => map.CI<DifficultyInfo>()?.Difficulty * RelativeEnemyStrength ?? 0f;
    private float density => map.CI<DifficultyInfo>()?.Density ?? 0f;

    public int NumberOfSpawns()
    {
        // Example: size 100 and density 1.5 give 10000 × 1.5 / 1000 − 1 = 14; size 20 gives −0.4,
        // which rounds up to 0.
        var numSpawns = Mathf.CeilToInt((int) mapSizeInfo * (int) mapSizeInfo * density / 1000 - 1);
        if (numSpawns < 0) numSpawns = 0;
        var min = map.CI<DifficultyInfo>()?.MinSpawns ?? -1;
        if (min != -1 && numSpawns < min) numSpawns = min;
        var max = map.CI<DifficultyInfo>()?.MaxSpawns ?? -1;
        // Applied after the minimum, so it wins when the two conflict.
        if (max != -1 && numSpawns > max) numSpawns = max;
        Debug.Log($"density = {density}  mapSizeInfo = {(int)mapSizeInfo}  spawns = {numSpawns}");
        return numSpawns;
    }
}
