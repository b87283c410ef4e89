/*
 * Shows the zone overlay while the selected object is a claim controller and hides it otherwise.
 * The check runs whenever selection changes, and any UI action change also hides the overlay.
 * Subscriptions are made in Initialize and removed in Dispose, both through the shared signal bus.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, scene: 1)]
public class ZoneColorWatchdog : MonoBehaviour, IInitializable, System.IDisposable
{
    [Inject] [NotNull] private SelectionController selectionController;
    [Inject] [NotNull] private ZoneColorOverlay zoneOverlay;
    [Inject] [NotNull] private List<ClaimCC> claimControllers;
    [Inject] [NotNull] private SignalBus signalBus;

    private bool IsClaimController([CanBeNull] GameObject go)
    {
        // Any GameObject with a ClaimCC component counts. A null selection never does.
        return go != null && go.HasComponent<ClaimCC>();
    }

    [Inject]
    public void Initialize()
    {
        signalBus.Subscribe<Signal.SelectionChanged>(OnSelectionChange);
        // Deactivate is subscribed directly, so the overlay turns off on any UI action change,
        // whatever the selection is.
        signalBus.Subscribe<Signal.UIActionChanged>(zoneOverlay.Deactivate);
    }

    public void Dispose()
    {
        // TryUnsubscribe is used, so Dispose does not throw if a subscription is not present.
        signalBus.TryUnsubscribe<Signal.SelectionChanged>(OnSelectionChange);
        signalBus.TryUnsubscribe<Signal.UIActionChanged>(zoneOverlay.Deactivate);
    }

    private void OnSelectionChange()
    {
        // Activate is called on every selection change that lands on a claim controller, including
        // moving from one claim controller to another.
        if (IsClaimController(selectionController.SelectedObject))
            zoneOverlay.Activate();
        else zoneOverlay.Deactivate();
    }
}
