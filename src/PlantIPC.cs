/*
 * Shows a plant's title and four labels: grow time, growth rate, growth and the water level of its
 * tile. Each label is refreshed every second and on each new selection.
 */
using JetBrains.Annotations;
using UnityEngine;

public class PlantIPC : AbstractIPC
{
    public PlantCC selectedObject;

    public override void Initialize([CanBeNull] object o)
    {
        selectedObject = o as PlantCC;
    }

    public override void UpdateUI()
    {
        uiRepo.Title(gameObject).UIText(localization.Get("UI.PlantTitle"));
        {
            // When the selected plant resolves to null through Real, the `?? 0` makes the label
            // show 0 instead of failing.
            uiRepo.Label(gameObject).UIText(() => localization.Get("UI.PlantGrowthTime", Mathf.Round(ExtGameObject.Real<PlantCC>(selectedObject)?.type.GrowTime ?? 0).ToString()), typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection));
        }
        {
            // Rates are fractions turned into rounded percentages, e.g. 0.456 × 100 = 45.6, which
            // rounds to 46.
            uiRepo.Label(gameObject).UIText(() => localization.Get("UI.PlantGrowthRate", Mathf.Round((ExtGameObject.Real<PlantCC>(selectedObject)?.GrowthRate() ?? 0) * 100).ToString()), typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection));
        }
        {
            uiRepo.Label(gameObject).UIText(() => localization.Get("UI.PlantGrowth", Mathf.Round((ExtGameObject.Real<PlantCC>(selectedObject)?.ExtrapolatedGrowth ?? 0) * 100).ToString()), typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection));
        }
        {
            uiRepo.Label(gameObject).UIText(() => localization.Get("UI.WaterState", Water()), typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection));
        }
    }

    /// <summary>
    /// Returns "-" when there is no plant, no tile, or no farmland on the tile.
    /// </summary>
    private string Water()
    {
        if (selectedObject == default) return "-";
        var tile = selectedObject.GetTile();
        if (tile == default) return "-";
        if (tile.farmLand == default) return "-";
        // Water is shown as a whole percent, e.g. 0.734 gives "73%".
        return Mathf.RoundToInt(tile.farmLand.water * 100) + "%";
    }
}
