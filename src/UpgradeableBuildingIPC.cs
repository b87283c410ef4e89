/*
 * Adds one button that starts or toggles the upgrade of the selected upgradeable building into its
 * target type. The icon and label switch once the upgrade is initiated, and the tooltip lists the
 * target type and its ingredients.
 */
using System;
using UnityEngine;
using Zenject;
using System.Linq;
using JetBrains.Annotations;

public class UpgradeableBuildingIPC : AbstractIPC
{
    [Inject] [NotNull] NextFrameManager nextFrameManager;
    [Inject] [NotNull] ObjectTypeRepo objectTypeRepo;
    public UpgradeableBuildingCC building;

    public override void Initialize([CanBeNull] object o)
    {
        building = o as UpgradeableBuildingCC;
    }

    public override void UpdateUI()
    {
        // The icon and text are callbacks refreshed every second; the text also refreshes on new
        // selection.
        uiRepo.ButtonLabelIcon(gameObject).UIIconName(IconFunction, typeof(Signal.EverySecond)).UIText(TextFunction, typeof(Signal.InfoPanelNewSelection), typeof(Signal.EverySecond)).UITooltip(Tooltip, TooltipPosition, TooltipPivot, TooltipAnchor).UIAction(UpgradeToggle);
    }

    string IconFunction()
    {
        if (building != null && building.initiated)
        {
            return "Right";
        }
        return "Size";
    }

    string TextFunction()
    {
        if (building != null && building.initiated)
        {
            return localization.Get("UI.UpgradeInProgress");
        }

        return localization.Get("UI.UpgradeBuilding", TargetType());
    }

    ToolTipInfo Tooltip()
    {
        return new ToolTipInfo(localization.Get("UI.UpgradeBuilding", TargetType()),
            localization.Get("UI.UpgradeBuilding.Desc", TargetType(), Ingredients()));
    }

    /// <summary>
    /// Gives an empty string with no building and "?" when no target type is set.
    /// </summary>
    string TargetType()
    {
        if (building == null)
        {
            return "";
        }
        if (string.IsNullOrEmpty(building.type.TargetType))
        {
            return "?";
        }

        return objectTypeRepo.Get(building.type.TargetType).localizedName;
    }

    string Ingredients()
    {
        if (building == null)
        {
            return "";
        }
        if (string.IsNullOrEmpty(building.type.TargetType))
        {
            return "?";
        }

        // Parses the recipe into type names and counts duplicates. For example, Plank, Plank,
        // Stone becomes "2x Plank, 1x Stone", in the order each name first appears.
        return building.type.Ingredients.ParseRecipeString().Select(objectTypeRepo.Get).Select(e => e.localizedName).GroupBy(i => i).Select(i => $"{i.Count()}x {i.Key}").Cat(", ");
    }

    void UpgradeToggle()
    {
        if (building == null)
        {
            return;
        }

        // While a construction job is attached, clicks are ignored so activation can't be flipped
        // mid-construction.
        if (building.gameObject.HasComponent<ConstructionJobCC>())
        {
            return;
        }
        building.ToggleActivation();
    }
}
