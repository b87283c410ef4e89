/*
 * Shows a scrolling log of message panels: on activation it builds one panel per entry already
 * held by the injected collector, and while subscribed it adds a panel for each EventHappened
 * signal. Initialize and Dispose pair the subscribe and unsubscribe on the signal bus.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class MessageLogController : ModalPanel, IInitializable, IDisposable
{
    [Inject, NotNull] private MessageLogCollector? logCollection;
    [Inject, NotNull] private DiContainer? diContainer;
    [Inject, NotNull] private NextFrameManager5? nextFrameManager5;
    public GameObject? prefab;
    [NotNull] public GameObject? mainPanel;

    public override bool DarkBackground => false;
    public override string ButtonID => "MessageLog";

    void Add([NotNull] MessageInfo? m)
    {
        if (m == null)
            throw new ArgumentNullException(nameof(m));

        if (mainPanel == null)
            throw new NullReferenceException(nameof(mainPanel));

        var go = Instantiate(prefab, mainPanel.transform);
        // Index 0 puts each new panel first, so the most recently added entry is at the top.
        go.transform.SetSiblingIndex(0);
        if (m.icon != null)
        {
            go.UIIcon(m.icon);
        }

        var messagePanelController = go.GetComponent<MessagePanelController>();
        if (messagePanelController == null) throw new ArgumentNullException(nameof(messagePanelController));

        // Keeps the panels in the log when clicked.
        messagePanelController.Init(m.text, m.text, m.go, m.place, false);
        messagePanelController.destroyOnClick = false;
        Destroy(go.GetComponent<ContentSizeFitter>());
    }

    protected override void MakeActive()
    {
        base.MakeActive();
        foreach (var vt in logCollection.events)
        {
            Add(vt);
        }
    }


    public override void UpdateUI()
    {
    }

    public void Initialize()
    {
        signalBus.Subscribe<Signal.EventHappened>(OnEvent);
    }

    void OnEvent([NotNull] Signal.EventHappened eh)
    {
        // Unity's overloaded null check, so a signal arriving after this object is destroyed adds
        // nothing.
        if (this != null && gameObject != null)
            Add(eh);
    }

    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.EventHappened>(OnEvent);
    }
}
