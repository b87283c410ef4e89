public partial class ObjectCounter {
    /// <summary>
    /// Counters restart with a cleared world; names still taken are skipped by FindNextNumber.
    /// </summary>
    public void Initialize() => signalBus.Subscribe<Signal.ClearWorldRequest>(countByType.Clear);

    public void Dispose() => signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(countByType.Clear);
}
