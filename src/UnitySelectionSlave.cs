/*
 * Subscribes Select to SelectionChanged signals through the Inject-marked Initialize and removes
 * that subscription in Dispose with TryUnsubscribe, which tolerates a missing subscription.
 */
using System;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class UnitySelectionSlave : IInitializable, IDisposable
{
	[Inject] [NotNull] private SignalBus signalBus;

	private void Select([NotNull] Signal.SelectionChanged selectionChanged)
	{
	}

	[Inject]
	public void Initialize()
	{
		signalBus.Subscribe<Signal.SelectionChanged>(Select);
	}

	public void Dispose()
	{
		signalBus.TryUnsubscribe<Signal.SelectionChanged>(Select);
	}
}
