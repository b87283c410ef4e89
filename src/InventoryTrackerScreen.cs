/*
 * Inventory panel listing each visible item type with its stock and recent change. At injection,
 * every item type gets two empty history lists. On each EveryFifthSecond or ChangeInventoryMode
 * signal, Track appends the counts without and with ship cargo. UpdateUI builds the panel once: a
 * cargo toggle, then one button per type that shows GetText, refreshes on those same signals and
 * opens the type in the production tree.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class InventoryTrackerScreen : ModalPanel, IInitializable, System.IDisposable
{
    [Inject, NotNull] private UIRepo uIRepo;
    [Inject, NotNull] private ItemTypes itemTypes;
    [Inject, NotNull] private TagRepo tagRepo;

    [NotNull] public GameObject ChartPanel;
    [NotNull] public GameObject ButtonPanel;
    [InjectOptional] private ProductionTreeWindowCC? productionTreeWindowCc;


    [JetBrains.Annotations.NotNull]
    private Dictionary<ObjectType, List<int>> history = new Dictionary<ObjectType, List<int>>();

    [JetBrains.Annotations.NotNull]
    private Dictionary<ObjectType, List<int>> historyWithCargo = new Dictionary<ObjectType, List<int>>();

    private bool includeCargo = true;

    public override string ButtonID => "InventoryMenu";

    private bool inited;

    [Inject]
    private void Init()
    {
        foreach (var type in itemTypes)
        {
            // Add throws if itemTypes yields a type twice. Track and GetText index these
            // dictionaries directly, so a type missing here makes them throw.
            this.history.Add(type, new List<int>());
            this.historyWithCargo.Add(type, new List<int>());
        }
    }
    

    public override void UpdateUI()
    {
        // The buttons are built on the first call only; later calls return at once.
        if (inited)
        {
            return;
        }

        // The flag is set before the null checks, so a missing panel throws once and later calls
        // then do nothing.
        inited = true;
        
        if (ButtonPanel == null)
        {
            throw new System.NullReferenceException(nameof(ButtonPanel));
        }

        uIRepo.ButtonLabelIcon(ButtonPanel)
            .UIText(localization.Get("UI.Inventory.ShowCargo"))
            .UIIcon("Compass")
            .UIHighlighted(() => includeCargo, typeof(Signal.ChangeInventoryMode))
            .UIAction(
                () =>
                {
                    // Fires ChangeInventoryMode, which refreshes the highlight and texts and also
                    // triggers Track, so each toggle adds an extra sample to both histories.
                    this.includeCargo = !this.includeCargo;
                    this.signalBus.Fire<Signal.ChangeInventoryMode>();
                }
            )
            .UITooltip("UI.Inventory.ShowCargo");

        if (ChartPanel == null)
        {
            throw new System.NullReferenceException(nameof(ChartPanel));
        }

        // Types flagged InvisibleToUser are left out; the rest are listed by localized name.
        foreach (var type in (
            from i in itemTypes
            where i != null && !i.baseInfo.InvisibleToUser
            orderby i.localizedName
            select i))
        {
            uIRepo.ButtonLabelIcon(ChartPanel)
                .UIOverrideHeight(58)
                .UIIconSize(50)
                .UIIcon(type.GetIcon())
                .UIText(() => GetText(type), typeof(Signal.ChangeInventoryMode), typeof(Signal.EveryFifthSecond))
                .UIAction(() => OpenInProductionTree(type));
        }
    }

    private void OpenInProductionTree([NotNull] ObjectType type)
    {
        if (productionTreeWindowCc != null)
        {
            productionTreeWindowCc.ShowObject(type);
        }
    }

    private void Track()
    {
        // A destroyed Unity object compares equal to null, so a signal that arrives after
        // destruction does nothing.
        if (this == null)
        {
            return;
        }
        foreach (var type in itemTypes)
        {
            this.history[type].NN("?").Add(this.Count(type, false));
            this.historyWithCargo[type].NN("?").Add(this.Count(type, true));
        }
    }

    private int Count([NotNull] ObjectType type, bool _includeCargo)
    {
        var amount = tagRepo.CountItems(type);
        // Cargo is added only when a ship instance exists.
        if (_includeCargo && ShipCC.instance != null)
        {
            amount += ShipCC.instance.cargoHold.Count(type);
        }

        return amount;
    }

    private string GetText([NotNull] ObjectType type)
    {
        int amount = this.Count(type, this.includeCargo);
        var hist = (this.includeCargo ? this.historyWithCargo[type] : this.history[type]).NN("?");
        int rate = 0;

        // Rate compares the current amount with the sample 12 entries from the end, or with the
        // oldest sample if there are fewer. For example, with 30 samples it reads index 18, and
        // with 5 samples it reads index 0.
        if (hist.Any())
        {
            rate = amount - hist
                                .ElementAt(Mathf.Max(0, hist.Count - 12));
        }

        // With zero amount and zero rate, only the name is shown, dimmed at alpha #44. Otherwise
        // the alpha is full and the text shows the change, for example "10 (-3)" or "10 (+4)".
        var color = "#44";
        var text = "";

        if (amount != 0 || rate != 0)
        {
            color = "#FF";
            var change = "";
            if(rate != 0)
            {
                change = $" ({(rate > 0 ? $"+{rate}" : rate.ToString())})";
            }
            text = $"{amount}{change}";
        }

        return $"<size=75%><alpha={color}>{type.localizedName}\n<size=100%>{text}";
    }

    [Inject]
    public void Initialize()
    {
        // Dispose uses TryUnsubscribe, so it does not throw when these subscriptions are absent.
        this.signalBus.Subscribe<Signal.EveryFifthSecond>(this.Track);
        this.signalBus.Subscribe<Signal.ChangeInventoryMode>(this.Track);
    }

    public void Dispose()
    {
        this.signalBus.TryUnsubscribe<Signal.EveryFifthSecond>(this.Track);
        this.signalBus.TryUnsubscribe<Signal.ChangeInventoryMode>(this.Track);
    }
}
