/*
 * While initialized, listens for fail signals and fires a "FailCloud" smoke cloud at the failing
 * actor's position. Initialize subscribes and Dispose unsubscribes.
 */
using System;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, lazy: true)]
public class FailEventProcessor : IInitializable, IDisposable
{
    [Inject] [NotNull] private SignalBus signalBus;

    private void OnFail([NotNull] Signal.FailEvent fe)
    {
        // Events whose actor is gone are ignored.
        if (fe.actor != null && fe.actor.transform != null)
            signalBus.Fire(new Signal.SmokeCloudEvent(fe.actor.SafePosition(),
                "FailCloud"));
    }
    
    public void Initialize()
    {
        signalBus.Subscribe<Signal.FailEvent>(OnFail);
    }

    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.FailEvent>(OnFail);
    }
}
