/*
 * Turns messages published on the signal bus into panels. Initialize subscribes Add to two signal
 * types, and Dispose removes those subscriptions. For each message, Add instantiates the panel
 * prefab under this object through the DI container and applies the optional icon. It then
 * initializes the panel with the message text as both shown text and tooltip, and fires a sound
 * signal chosen by the jingle value.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using JetBrains.Annotations;
using Zenject;

/// <summary>
/// Payload for one message. Text is required, while a null icon, place or go just skips the
/// matching icon, camera move or selection; autodestroy closes the panel after its timeout.
/// </summary>
public class MessageInfo {
    [NotNull] public string text;
    [CanBeNull] public string icon;
    [CanBeNull] public Tile place;
    [CanBeNull] public GameObject go;

    public enum EJingle {
        None,
        Neutral,
        Positive,
        Negative,
        Won
    }

    public EJingle jingle;
    public bool autodestroy;
}

[Bind(Bind.From.ComponentInHierarchy)]
public class MessageSystem : MonoBehaviour, IInitializable, IDisposable
{
	// Public Members

	public GameObject prefab;

	// Injections

	[Inject] [NotNull] DiContainer DiContainer;
	[Inject] [NotNull] SignalBus signalBus;

	// Private Methods

	void Add([NotNull] MessageInfo m)
	{
		// A destroyed component compares equal to null in Unity, so a signal delivered after
		// destruction is ignored instead of instantiating under a dead transform.
		if(this == null)
		{
			return;
		}
		if(m == null)
		{
			throw new ArgumentNullException(nameof(m));
		}

        // Instantiating through the container lets the panel's own injected fields be filled.
        GameObject go = DiContainer.InstantiatePrefab(prefab, transform);

        if(m.icon != null) {
            go.UIIcon(m.icon);
        }

        go.GetComponentNotNull<MessagePanelController>().Init(m.text, m.text, m.go, m.place, m.autodestroy);
        FitterRemover.Setup(gameObject);

        switch (m.jingle) {
            case MessageInfo.EJingle.None:
                break;
            case MessageInfo.EJingle.Neutral:
                signalBus.Fire(new Signal.SoundEvent("JingleMessage"));
                break;
            case MessageInfo.EJingle.Positive:
                signalBus.Fire(new Signal.SoundEvent("JinglePositiveMessage"));
                break;
            case MessageInfo.EJingle.Negative:
                signalBus.Fire(new Signal.SoundEvent("JingleNegativeMessage"));
                break;
            case MessageInfo.EJingle.Won:
                signalBus.Fire(new Signal.SoundEvent("JingleWon"));
                break;
            default:
                // An enum value outside the listed cases throws only after the panel has already
                // been created and initialized.
                throw new ArgumentOutOfRangeException();
        }
	}

	// IInitializable implementation

	public void Initialize()
	{
		signalBus.Subscribe<Signal.EventHappened>(Add);
		signalBus.Subscribe<Signal.TutorialMessage>(Add);
	}

	// IDisposable implementation

	public void Dispose()
	{
		signalBus.TryUnsubscribe<Signal.EventHappened>(Add);
		signalBus.TryUnsubscribe<Signal.TutorialMessage>(Add);
	}
}
