/*
 * Base for popup content components: subclasses get their data through Initialize and refresh
 * through UpdateUI, and use CreateHeadLine to start their layout with the injected UI helpers.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <inheritdoc />
/// <summary>
///     Wrapper für InfoPopupContainer
/// </summary>
public abstract class AbstractIPC : MonoBehaviour
{
    protected static Vector2 TooltipPivot => new Vector2(1, 0);


    protected static Vector2 TooltipAnchor => new Vector2(1, 0);


    protected static Vector3 TooltipPosition => new Vector3(-325, 0, 0);

    [Inject] [NotNull] protected UIRepo uiRepo;

    [Inject] [NotNull] protected Localization localization;

    [Inject] [NotNull] protected SignalBus signalBus;

    public abstract void UpdateUI();

    [NotNull]
    protected GameObject CreateHeadLine([CanBeNull] string displayname, int addcols = 0)
    {
        // The label narrows by 35 per extra column (addcols 2 gives 250 - 70 = 180), and the rule
        // is added after the row so it sits beneath it.
        var headLineContainer = this.uiRepo.HorizontalPanel(this.gameObject);

        this.uiRepo.Label(headLineContainer).UIText(displayname).UITextWidth(250 - 35 * addcols);

        this.uiRepo.HR(this.gameObject);
        return headLineContainer;
    }

    public abstract void Initialize(object o);
}
