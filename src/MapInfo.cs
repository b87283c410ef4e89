/*
 * Map description built as a collection of info components plus a seed. Besides copying another
 * map, it answers terrain questions from its TerrainInfo and ShaderInfo entries, which are paired
 * by position: entry i of each list belongs together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class MapInfo : InfoCollection
{
    public int MapSeed;

    public void CopyFrom([NotNull] MapInfo loaded_map)
    {
        if (loaded_map == null) throw new ArgumentNullException(nameof(loaded_map));
        
        MapSeed = loaded_map.MapSeed;
        while (elements.Count > 0) elements.RemoveAt(0);
        elements.AddRange(loaded_map.elements);
    }

    public float TerrainOfTierAbove(int tier)
    {
        float all = CIs<TerrainInfo>().Count();
        // Fraction of terrains whose Tier is at least tier. Tiers 1, 2, 2, 3 with tier 2 give
        // 0.75, and with no terrains the result is 0/0, which is NaN.
        return (float)CIs<TerrainInfo>().Count(t => t.Tier >= tier) / all;
    }

    public int TerrainCount()
    {
        return CIs<TerrainInfo>().Count();
    }

    public (TerrainInfo ti, ShaderInfo si) GetTerrainInfo(int x, int y)
    {
        float noisefactor = 0.15f;
        float ttall = (float) y / this.CINN<MapSizeInfo>().Size;
        float noise = Mathf.PerlinNoise(x/20.0f, y/40.0f);
        // Perlin noise shifts the relative height by up to about 0.075 either way.
        ttall += (-0.5f + noise) * noisefactor;
        float offs = -0.22f;
        // Stretches the 0..1 range to -0.22..1.22, so the first and last terrains cover wider
        // bands after clamping. With 3 terrains and ttall 0.5, the index is floor(1.5) = 1.
        ttall = offs + ttall * (1f - offs * 2f);

        var shaderinfos = CIs<ShaderInfo>().ToList();
        var terrains = CIs<TerrainInfo>().ToList();

        if (terrains.Count != shaderinfos.Count)
            Debug.LogException(new Exception("Terrain info count != shader info count"));

        int idx = Mathf.Clamp((Mathf.FloorToInt(ttall * terrains.Count)), 0, (terrains.Count - 1));
        
        return (terrains.ElementAt(idx).NN("?"), shaderinfos.ElementAt(idx).NN("?"));
    }

    // ReSharper disable once ConvertToPrimaryConstructor
    public MapInfo([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name) { }
}
