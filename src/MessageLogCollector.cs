/*
 * Keeps a public list of EventHappened signals and the injected SignalBus, and implements
 * Zenject's IInitializable and IDisposable.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public partial class MessageLogCollector : IInitializable, System.IDisposable
{
    [Inject] [NotNull] private SignalBus signalBus;

    [JetBrains.Annotations.NotNull]
    public readonly List<Signal.EventHappened> events = new List<Signal.EventHappened>();
}
