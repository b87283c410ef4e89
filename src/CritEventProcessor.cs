/*
 * Turns each CritEvent on the signal bus into a SmokeCloudEvent named "CritCloud" at the actor's
 * position. Initialize subscribes and Dispose unsubscribes, so the handler is live only between
 * those two calls.
 */
using System;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, (short)63, false)]
public class CritEventProcessor : IDisposable, IInitializable
{
    [Inject]
    [NotNull]
    private SignalBus signalBus;

    private void OnCrit([NotNull] CritEvent critEvent)
    {
        var actor = critEvent.actor;
        // Actors that are null or have no transform get no cloud.
        if (actor != null && actor.transform != null)
        {
            signalBus.Fire(new SmokeCloudEvent(actor.SafePosition(), "CritCloud"));
        }
    }

    public void Dispose()
    {
        signalBus.TryUnsubscribe<CritEvent>(OnCrit);
    }

    public void Initialize()
    {
        signalBus.Subscribe<CritEvent>(OnCrit);
    }
}
