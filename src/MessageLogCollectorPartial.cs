using JetBrains.Annotations;

public partial class MessageLogCollector
{
    public void Initialize()
    {
        signalBus.Subscribe<Signal.EventHappened>(OnEvent);
        signalBus.Subscribe<Signal.ClearWorldRequest>(OnClear);
    }

    /// <summary>
    /// Kept in arrival order; MessageLogController replays them so the newest ends on top.
    /// </summary>
    private void OnEvent([NotNull] Signal.EventHappened eh) => events.Add(eh);

    private void OnClear() => events.Clear();

    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.EventHappened>(OnEvent);
        signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(OnClear);
    }
}
