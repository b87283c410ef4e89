/*
 * Shows a single-page inventory grid of every item type, grouped by tier from 1 to 9 and sorted by
 * localised name within a tier. Each item button displays how many of that item the cargo holds.
 * After each tier, empty placeholder icons pad the grid to a multiple of 12. Start registers this
 * screen with the page controller and selects page 0, which triggers ShowPage.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class WorldMapInventoryScreen : ModalPanel, IPageSelectionClient
{
    [Inject] [NotNull] private GlobalInfo globalInfo;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    /// <summary>
    /// A null ButtonID means no button ID is supplied for this panel.
    /// </summary>
    public override string ButtonID => null;


    public PageSelectionController pageSelectionController;
    public GameObject Container;

    public int NumberOfPages()
    {
        return 1;
    }

    void Start()
    {
        // Registering before SetPage means the controller already knows this client when it asks
        // it to draw page 0.
        pageSelectionController.Register(this);
        pageSelectionController.SetPage(0);
    }

    public void ShowPage(int i)
    {
        // The grid is rebuilt from scratch each time, so old buttons never stack up.
        Container.ClearChildren();
        var count = 0;
        // Only tiers 1 to 9 are listed, so item types with any other tier never appear.
        for (var tier = 1; tier < 10; tier++)
        {
            foreach (var entry in objectTypeRepo.ItemTypes.Where(t => t.baseInfo.Tier == tier)
                .OrderBy(t => t.localizedName))
            {
                // Counts cargo entries of this type by name, since cargo brought from a map holds that scene's
                // types; zero shows no number.
                var num = globalInfo.GetCargo().Count(e => e?.name == entry.name);
                // A count of zero passes null, which leaves the button without a number.
                uiRepo.ButtonObjectType(Container, entry).UIText(num > 0 ? $"{num}" : null).UIDisableHighlight();
                count++;
            }

            // count carries over between tiers, so each tier starts on a fresh row of 12. For
            // example, 5 items in tier 1 add 7 empties, bringing count to 12. A tier with no items
            // adds none.
            for (; count % 12 != 0; count++)
            {
                uiRepo.ButtonIcon(Container).UIIcon("Empty").UIColorImage(uiRepo.colorImpossible)
                    .UIDisableHighlight();
            }
        }
    }
}
