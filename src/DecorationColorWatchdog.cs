/*
 * Shows the decoration overlay while the selected object has a DecorationCC and hides it
 * otherwise. It checks again on each SelectionChanged signal received between Initialize and
 * Dispose.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, scene: 1)]
public class DecorationColorWatchdog : MonoBehaviour, IInitializable, IDisposable
{
	[Inject,NotNull] private SignalBus signalBus;

	[Inject,NotNull] private DecorationColorOverlay decorationOverlay;
	[Inject,NotNull] private SelectionController selectionController;

	/// <summary>
	/// A null selection counts as no decoration, so clearing the selection hides the overlay.
	/// </summary>
	private bool IsDecorationController([CanBeNull] GameObject go) => go != null && go.HasComponent<DecorationCC>();

	private void OnSelectionChanged()
	{
		if (IsDecorationController(selectionController.SelectedObject))
		{
			decorationOverlay.Activate();
		}
		else
		{
			decorationOverlay.Deactivate();
		}
	}

	public void Initialize()
	{
		signalBus.Subscribe<Signal.SelectionChanged>(OnSelectionChanged);
	}

	public void Dispose()
	{
		signalBus.TryUnsubscribe<Signal.SelectionChanged>(OnSelectionChanged);
	}
}
