/*
 * Builds a pasture panel: a headline, a scrollable list of animal buttons, and a capacity label.
 * Initialize stores the pasture zone and calls UpdateContent, but that does nothing until UpdateUI
 * has created both containers, so UpdateUI calls it again afterwards. Choosing an animal sets it
 * on the zone and fires ProductionChanged, which refreshes each button's highlight.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static ExtMetaGameObject;

public sealed class PastureIPC : AbstractIPC
{
    [Inject, NotNull]
    private List<ActorCC> actors;

    public PastureZoneCC thing;
    private GameObject scrollContainer;
    private GameObject animalContainer;

    public override void Initialize([CanBeNull] object o)
    {
        thing = o as PastureZoneCC;
        UpdateContent();
    }

    public override void UpdateUI()
    {
        CreateHeadLine($"{localization.Get("UI.SelectAnimal")}:");
        scrollContainer = uiRepo.ScrollableVerticalContainer(gameObject, out GridLayoutGroup group);
        animalContainer = group.gameObject;
        UpdateContent();
        uiRepo.HR(gameObject);
        // The capacity text is re-read every second and on each new selection.
        uiRepo.Label(gameObject).UIText(CapacityString, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection));
    }

    private void UpdateContent()
    {
        // Skips the rebuild when there is no pasture or the containers are not yet built, which is
        // the case when Initialize runs before UpdateUI.
        if (thing != default && animalContainer != default && scrollContainer != default)
        {
            animalContainer.ClearChildren();
            foreach (var recipe in thing.GetPossibleAnimals())
            {
                if (animalContainer == null) throw new System.NullReferenceException("animalContainer");
                // The active flag is worked out once, when the button is built: it is true only if
                // some live neutral actor has exactly this animal type. The highlight is a lambda
                // that is re-evaluated on ProductionChanged.
                uiRepo.ButtonLabelIcon(animalContainer).
                    UIIcon(recipe.GetIcon()).
                    UIText(recipe.localizedName).
                    UITooltip(() => new ToolTipInfo(recipe), TooltipPosition, TooltipPivot, TooltipAnchor).
                    UIActive(actors.Any(a => a != null && a.gameObject != null && a.faction == Faction.Neutral && a.GetObjectType() == recipe)).
                    UIHighlighted(() => thing != default && thing.IsAnimalActive(recipe), typeof(Signal.ProductionChanged)).
                    UIAction(() => SetProduction(recipe));
            }
            if (scrollContainer != default)
            {
                // A vertical scrollbar value of 1 puts the list back at the top after rebuilding.
                scrollContainer.GetComponentNotNull<ScrollRect>().verticalScrollbar.NN("vsb").value = 1;
            }
        }
    }

    private string CapacityString()
    {
        // Shows "?" when no pasture is set; otherwise the used and total capacity fill the
        // localized pattern.
        if (thing == default) return "?";
        return localization.Get("UI.PastureCapacity", thing.CapacityUsed.ToString(), thing.CapacityTotal.ToString());
    }

    private void SetProduction([CanBeNull] ObjectType type)
    {
        if (thing != default && type != default)
        {
            thing.SetAnimal(type);
            signalBus.Fire(new Signal.ProductionChanged());
        }
    }
}
