/*
 * Lets the player pick which products a farm makes. UpdateUI adds a headline and a scrollable
 * list. UpdateContent then fills the list with one button per possible product; each button shows
 * whether its product is buildable and active, and toggles it on click. UpdateContent does nothing
 * until UpdateUI has created the container, so the call from Initialize only rebuilds an existing
 * list.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

/// farm production selecting inspector popup
public sealed class FarmProductionSelectorIPC : AbstractIPC
{
  public IFarmProductionSelection? thing;

  GameObject? scrollPanel;
  GameObject? container;

  public override void Initialize([CanBeNull] object o)
  {
    thing = o as IFarmProductionSelection;
    UpdateContent();
  }

  public override void UpdateUI()
  {
    CreateHeadLine(localization.Get("UI.SelectProduct") + ":");
    scrollPanel = uiRepo.ScrollableVerticalContainer(gameObject, out var container);
    // The out variable shadows the field, so the field is set explicitly to the container's
    // GameObject for UpdateContent to use.
    this.container = container.gameObject;

    UpdateContent();
  }

  void UpdateContent()
  {
    if (thing != null && container && scrollPanel)
    {
      // Clearing first keeps repeated calls from stacking duplicate buttons.
      container!.ClearChildren();

      foreach (var recipe in thing.GetPossibleProducts())
      {
        if (recipe == null) { throw new NullReferenceException(nameof(recipe)); }
        if (container == null) { throw new NullReferenceException(nameof(container)); }
        if (thing == null) { throw new NullReferenceException(nameof(thing)); }
        uiRepo.ButtonLabelIcon(container)
              .UIIcon(recipe.GetIcon())
              .UIText(recipe.localizedName)
              .UITooltip(()=>new ToolTipInfo(recipe), TooltipPosition, TooltipPivot, TooltipAnchor)
              .UIEnabled(() => thing.IsProductBuildable(recipe), typeof(Signal.InfoPanelNewSelection))
              .UIHighlighted(() => thing != null && thing.IsProductActive(recipe), typeof(Signal.ProductionChanged))
              .UIAction(()=>SetProduction(recipe));
      }

      if (scrollPanel == null) { throw new NullReferenceException(nameof(scrollPanel)); }
      // A vertical scrollbar value of 1 moves the rebuilt list back to its top.
      scrollPanel!.GetComponentNotNull<ScrollRect>().verticalScrollbar.NN("vsb").value = 1;
    }
  }

  void SetProduction([CanBeNull] ObjectType? recipe)
  {
    if (recipe != null && thing != null)
    {
      thing.ToggleProduct(recipe);
      // ProductionChanged re-evaluates every button's highlight, so the toggled product's new
      // state shows at once.
      signalBus.Fire<Signal.ProductionChanged>();
    }
  }
}
