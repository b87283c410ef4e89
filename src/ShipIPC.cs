/*
 * Lists the ship's loaded cargo types as a filterable grid of buttons, one per type, each showing
 * the loaded amount and pending unload and unloading that type when clicked. CargoPanel builds the
 * header, filter field, unload-all and halt buttons and the grid, then fills it through
 * UpdateCargoTypes, which Initialize and each filter edit also call. Buttons are kept in
 * buttonsOnScreen by type and are only hidden or shown again, not destroyed, and the grid is
 * updated only when CargoTypesChanged reports a difference. All cargo access goes through
 * ShipCC.instance and yields nothing, false or "?" while it is null.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

public class ShipIPC : AbstractIPC
{
    [Inject] [NotNull] private KeyLockManager lockManager;
    private GameObject contunload;
    [CanBeNull] private List<(ObjectType, int)> currentTypes;
    private GameObject iconGridContainer;

    private string typeNamefilter = "";
    /// <summary>
    /// Cache of created buttons keyed by cargo type; entries are never removed, so a type that
    /// reappears reuses its button.
    /// </summary>
    [NotNull] private readonly Dictionary<ObjectType, GameObject> buttonsOnScreen = new();
    [CanBeNull]
    private CargoHold cargo => ShipCC.instance != null ? ShipCC.instance.cargoHold : null;

    public override void Initialize(object o)
    {
        signalBus.Fire(new Signal.ShipCargoChanged());
        typeNamefilter = "";
        UpdateCargoTypes();
    }


    private void UnloadAll()
    {
        if (ShipCC.instance != null) ShipCC.instance.cargoHold.UnloadAll();
    }

    private void HaltUnloadAll()
    {
        if (ShipCC.instance != null) ShipCC.instance.cargoHold.HaltUnloadAll();
    }

    private void Unload([CanBeNull] ObjectType t)
    {
        if (t == null || cargo == null) return;
        cargo.Unload(t);
    }

    private bool AnyLoaded([NotNull] ObjectType type)
    {
        return cargo != null && cargo.Get(type).content > 0;
    }

    private string Loaded([NotNull] ObjectType type)
    {
        if (cargo == null) return "?";
        var a = cargo.Get(type);
        var res = a.content.ToString();
        // Compacts large amounts: 12345 becomes "12k" by flooring thousands, and 1234 becomes
        // "1.2k" by flooring hundreds and dividing by ten.
        if (a.content >= 10000)
        {
            res = $"{Mathf.RoundToInt(Mathf.Floor(a.content / 1000f))}k";
        }
        else if (a.content >= 1000)
        {
            res = $"{Mathf.RoundToInt(Mathf.Floor(a.content / 100f)) / 10f}k";
        }

        // Adds a second line with the amount queued plus being unloaded, e.g. 2500 gives "-2k" and
        // 40 gives "-40"; zero adds nothing.
        var need = a.tounload + a.beingunloaded;
        if (need >= 1000)
        {
            res += $"\n-{Mathf.Floor(need / 1000f)}k";
        }
        else if (need != 0)
        {
            res += $"\n-{need}";
        }

        return res;
    }

    public override void UpdateUI()
    {
        CargoPanel();
    }

    private void UpdateFilter([CanBeNull] string arg0)
    {
        typeNamefilter = arg0 ?? "";
        UpdateCargoTypes();
    }
    
    private void CargoPanel()
    {
        var cont = CreateHeadLine(localization.Get("UI.StoredCargo"), 1);
        TMPro.TMP_InputField txt;
        txt = uiRepo.InputField(gameObject, localization.Get("UI.TypeNameFilter"))
                        .UIInputFieldOnEdit(UpdateFilter)
                        .UIInputFieldText(() => "", typeof(Signal.InfoPanelNewSelection)).GetComponentNotNull<TMPro.TMP_InputField>();
                    lockManager.RegisterInputField(txt);
        uiRepo.ButtonMiniIcon(cont)
            .UIIcon("Unload")
            .UIAction(UnloadAll)
            .UITooltip("UI.UnloadAll")
            .UIActive(true).UIIconSize(20);
        uiRepo.ButtonMiniIcon(cont)
            .UIIcon("SelectNone")
            .UIAction(HaltUnloadAll)
            .UITooltip("UI.HaltUnloadAll")
            .UIActive(true).UIIconSize(20);
        
        iconGridContainer = uiRepo.ScrollableIconGridContainer(gameObject, out var gridlayout, 200);
        contunload = gridlayout.gameObject;

        UpdateCargoTypes();
        uiRepo.DescriptionLine(gameObject, localization.Get("UI.StoredCargo.Help"));

    }

    private void UpdateCargoTypes()
    {
        // Does nothing until CargoPanel has created the grid, and skips the update while the
        // displayed type list is unchanged.
        if (this != null && contunload != null && CargoTypesChanged())
        {
            currentTypes = (from e in ItemTypesToDisplay() select e).ToList();

            foreach (var btn in buttonsOnScreen)
            {
                if (!ItemTypesToDisplay().Any(e => e.Item1 == btn.Key))
                {
                    if(btn.Value != null)btn.Value!.SetActive(false);
                }
            }

            foreach (var item in ItemTypesToDisplay())
            {
                if (buttonsOnScreen.ContainsKey(item.Item1))
                {
                    buttonsOnScreen[item.Item1]!.SetActive(true);
                    continue;
                }

                var btn = uiRepo.ButtonObjectType(contunload.NN("?"), item.Item1, TooltipPosition, TooltipPivot, TooltipAnchor)
                    .UIAction(() => Unload(item.Item1))
                    .UIActive(() => AnyLoaded(item.Item1.NN("item.type")), typeof(Signal.ShipCargoChanged))
                    .UIText(() => Loaded(item.Item1.NN("item.type")), typeof(Signal.ShipCargoChanged));
                buttonsOnScreen.Add(item.Item1, btn);
            }

            if (iconGridContainer != null)
            {
                // Sets the vertical scrollbar to 1, which in Unity is the top of the scroll view.
                iconGridContainer.GetComponentNotNull<ScrollRect>().verticalScrollbar.NN("vsb")!.value = 1;
            }
        }
    }

    [Pure]
    private bool CargoTypesChanged()
    {
        // The tuples are compared by value, so a change in the int next to a type also counts as a
        // change; order and duplicates are ignored.
        return currentTypes == null ||
               ItemTypesToDisplay().Any(e => !currentTypes.Contains(e)) ||
               currentTypes.Any(e => !ItemTypesToDisplay().Contains(e));
    }

    [NotNull]
    private IEnumerable<(ObjectType, int)> ItemTypesToDisplay()
    {
        if (ShipCC.instance == null)
        {
            return new List<(ObjectType, int)>();
        }

        // Keeps types whose localized name contains the filter, ignoring case, and sorts by the
        // tuple's int, largest first.
        return ShipCC.instance.cargoHold.GetLoadedTypes()
                     .Where(t => t.Item1.localizedName.ToLower().Contains(typeNamefilter.ToLower()))
                     .OrderByDescending(t => t.Item2);
    }
}
