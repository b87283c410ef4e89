/*
 * Builds a recipe picker: a headline with a propagate-to-stockpiles button, and a scrollable list
 * with one button per possible recipe. As in the other panels, Initialize calls UpdateContent, but
 * the list is only filled once UpdateUI has created the panel. Clicking a recipe toggles it on the
 * target and fires ProductionChanged, which refreshes each button's highlight and active state.
 */
using JetBrains.Annotations;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static ExtMetaGameObject;

public sealed class ProductionSelectorIPC : AbstractIPC
{
    [Inject, NotNull] private IconParser iconParser;

    public IProductionSelection thing;
    private GameObject scrollContainer;
    private GameObject panel;

    public override void Initialize([CanBeNull] object o)
    {
        thing = o as IProductionSelection;
        UpdateContent();
    }

    public override void UpdateUI()
    {
        // Removes earlier children so that calling UpdateUI again does not duplicate the headline
        // or the list.
        gameObject.ClearChildren();
        var headGroup = CreateHeadLine(localization.Get("UI.SelectProduct") + ":", 0);
        // The button is enabled only when the target is a ManualWorkshopCC whose type is
        // ManualWorkshopInfo with AllowsPropagateToStockpiles set; for any other target it stays
        // visible but disabled.
        uiRepo.ButtonMiniIcon(headGroup)
            .UIIcon("road")
            .UIAction(PropagateToStockpile)
            .UITooltip("UI.PropagateToAll")
            .UIEnabled(() => (thing is ManualWorkshopCC ws && ws.type is ManualWorkshopInfo wsi) ? wsi.AllowsPropagateToStockpiles : false, typeof(Signal.InfoPanelNewSelection))
            .UIActive(true)
            .UIIconSize(20);
        scrollContainer = uiRepo.ScrollableVerticalContainer(gameObject, out GridLayoutGroup group);
        panel = group.gameObject;
        UpdateContent();
    }

    private void PropagateToStockpile()
    {
        if (thing != default)
        {
            // Only manual workshops can propagate; for other targets the click does nothing.
            if (thing is ManualWorkshopCC ws)
            {
                ws.PropagateToAllOutputs();
            }
        }
    }

    private void UpdateContent()
    {
        if (thing != default && panel != default)
        {
            panel.ClearChildren();
            foreach (var recipe in thing.GetPossibleRecipes())
            {
                if (thing == null) throw new System.NullReferenceException("thing");
                if (recipe == null) throw new System.NullReferenceException("recipe");
                // True when another recipe shares this recipe's first output. For example, two
                // recipes both making the same item give a count of 2, so true is passed to
                // GetOutputString.
                var multipleRecipesWithSameOutput = thing.GetPossibleRecipes().Count(r => r != null && r.outputs.SafeGetByIndex(0) == recipe.outputs.SafeGetByIndex(0)) > 1;
                if (panel == null) throw new System.NullReferenceException("panel");
                uiRepo.ButtonLabelIcon(panel)
                    .UIIcon(recipe.outputs.Length > 0 ? recipe.outputs[0].GetIcon() : IconTextureBuffer.Get("Empty"))
                    .UIText(() => iconParser.Parse(recipe.GetOutputString(multipleRecipesWithSameOutput)))
                    .UITextWidth(500, false)
                    .UITooltip(() => new ToolTipInfo(recipe), TooltipPosition, TooltipPivot, TooltipAnchor)
                    .UIHighlighted(() => thing != default && thing.IsRecipeActive(recipe), typeof(Signal.ProductionChanged))
                    .UIActive(() => thing != default && thing.IsRecipePossible(recipe), typeof(Signal.ProductionChanged))
                    .UIAction(() => SetProduction(recipe));
            }
            if (scrollContainer != default)
            {
                // A vertical scrollbar value of 1 scrolls the rebuilt list back to the top.
                scrollContainer.GetComponentNotNull<ScrollRect>().verticalScrollbar.NN("vsb").value = 1;
            }
        }
    }

    private void SetProduction(Recipe recipe)
    {
        if (thing != default)
        {
            thing.ToggleRecipe(recipe);
            signalBus.Fire(new Signal.ProductionChanged());
        }
    }
}
