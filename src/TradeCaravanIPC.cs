/*
 * Lists the trade offers of a selected caravan as buttons, one per offer, plus a countdown to the
 * caravan's next update. Initialize stores the caravan and rebuilds the panel at once; UpdateUI
 * clears all children first, so calling it again replaces the buttons rather than adding to them.
 * Each button executes its trade and stays active only while the caravan allows it, rechecked on
 * EverySecond.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class TradeCaravanIPC : AbstractIPC
{
    [CanBeNull] private TradeCaravanCC selectedCaravan;
    [Inject, NotNull] private IconParser iconParser;

    public override void Initialize(object o)
    {
        selectedCaravan = o as TradeCaravanCC;
        UpdateUI();
    }

    public override void UpdateUI()
    {
        gameObject.ClearChildren();
        if (selectedCaravan != null)
        {
            foreach (var offer in selectedCaravan.TradeOffers())
            {
                if (offer == null) continue;
                var text =
                    $"1x #{offer.offer.name}# {offer.offer.localizedName} \n → {offer.ReceiveGoodsPerOfferGoods}x #{offer.receive.name}# {offer.receive.localizedName}";
                text = iconParser.Parse(text);
                uiRepo.ButtonLabelIcon(gameObject)
                      .UIIcon("Refine")
                      .UIAction(() => ExecuteTrade(offer))
                      .UIOverrideHeight(60f)
                      .UIActive(() => CanExecuteTrade(offer), typeof(Signal.EverySecond))
                      .UIText(text)
                      .UITooltip(() => new ToolTipInfo(offer.receive), TooltipPosition, TooltipPivot, TooltipAnchor);
            }
        }
        else
        {
            // Without a caravan, five blank offer buttons with no action are shown.
            for (var i = 0; i < 5; i++)
            {
                var text = "1x \n → ";
                uiRepo.ButtonLabelIcon(gameObject)
                      .UIIcon("Refine")
                      .UIOverrideHeight(60f)
                      .UIText(text);
            }
        }

        uiRepo.HR(gameObject);
        uiRepo.Label(gameObject).UIText(RefreshText, typeof(Signal.EverySecond));
    }

    private string RefreshText()
    {
        // Empty text when no caravan is selected.
        if (selectedCaravan == null) return "";
        var seconds = selectedCaravan.SecondsUntilNextUpdate();
        // Splits the total seconds, e.g. 125 gives 5 seconds and 2 minutes, and the seconds are
        // then padded to "05".
        var secondsNumber = seconds % 60;
        var minutesNumber = Mathf.FloorToInt((seconds - secondsNumber) / 60f);
        var secondsString = secondsNumber.ToString();
        if (secondsString.Length == 1) secondsString = "0" + secondsString;

        return localization.Get("UI.TradeCaravan.TimeLeft", minutesNumber.ToString(), secondsString);
    }

    private bool CanExecuteTrade([CanBeNull] TradeCaravanRecipe offer)
    {
        return selectedCaravan != null && selectedCaravan.CanExecuteTrade(offer);
    }

    private void ExecuteTrade([CanBeNull] TradeCaravanRecipe offer)
    {
        if (selectedCaravan != null && offer != null)
        {
            selectedCaravan.ExecuteTrade(offer);
        }
    }
}
