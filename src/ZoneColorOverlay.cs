/*
 * Colours map tiles by zone: enemy tiles are dark, player tiles are tinted by their claim colour,
 * and all other tiles are transparent. Init fills the colour table once at injection, and Activate
 * hands the base overlay a per-tile lookup into that table.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, prefab: "ui/ZoneColorOverlay", scene: 1)]
public class ZoneColorOverlay : AbstractOverlay
{
    [NotNull] private readonly List<Color> ZoneColors = new List<Color>();

    [Inject]
    void Init()
    {
        // Index 0 is fully transparent and index 1 is half-transparent black. Indices 2 to 6 are
        // hues 0.025, 0.2, 0.375, 0.55 and 0.725 at half saturation and half alpha.
        ZoneColors.Add(new Color(0f, 0f, 0f, 0f));
        ZoneColors.Add(Util.FromHSVA(0f, 0f, 0f, 0.5f));
        for (var i = 0; i < 5; i++)
        {
            var v = 0.025f + 0.175f * i;
            ZoneColors.Add(Util.FromHSVA(v, 0.5f, 1f, 0.5f));
        }
    }

    private int ValFunction([CanBeNull] Tile t)
    {
        if (t == null) return 0;
        if (t.faction == Faction.Enemy) return 1;
        // The table holds seven entries, so claim colours 0 to 4 map to indices 2 to 6.
        if (t.faction == Faction.Player) return t.claim.color + 2;
        return 0;
    }


    public void Activate()
    {
        // The lambda is called per tile, which means the colour reflects each tile's faction and
        // claim at the time the base overlay evaluates it.
        Activate(t => ZoneColors[ValFunction(t)]);
    }
}
