/*
 * Base for full-screen panels that open and close as a toggle. A static currentPanel allows only
 * one open panel at a time: opening a panel first closes the current one. While a panel is open,
 * the dark background markers are shown, the keys are locked and the linked toolbar button is
 * highlighted.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public abstract class ModalPanel : MonoBehaviour
{
    [NotNull] [Inject] private WelmeraButtonLockerHighlighter highlighter;

    [NotNull] [Inject] protected SignalBus signalBus;

    [NotNull] [Inject] protected UIRepo uiRepo;

    [NotNull] [Inject] protected Localization localization;

    [InjectOptional] [CanBeNull] protected InputManager inputManager;

    [InjectOptional] [CanBeNull] protected KeyLockManager lockManager;

    /// <summary>
    /// Shared by all panels. Set by MakeActive and cleared by MakeInactive.
    /// </summary>
    public static ModalPanel currentPanel;

    [CanBeNull] public abstract string ButtonID { get; }

    /// <summary>
    /// Subclasses override these to keep the keys usable or to skip the dark background.
    /// </summary>
    public virtual bool DeactivateKeys => true;
    public virtual bool DarkBackground => true;

    public virtual void UpdateUI()
    {
    }

    public void ActivatePanel()
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        if (this.gameObject == null)
        {
            return;
        }

        // Toggles the panel: an open panel closes, a closed one opens, and then the button
        // highlight is updated to match.
        if (this.gameObject.activeSelf == true)
        {
            this.MakeInactive();
        }
        else
        {
            this.MakeActive();
        }

        this.UpdateButtonHighlight();
    }

    protected virtual void MakeActive()
    {
        if (this.inputManager != null)
        {
            // Cancels any running input action before the panel takes focus.
            this.inputManager.DeactivateCurrentAction();
        }


        // Must run before currentPanel is reassigned below, or it would close this panel instead
        // of the previously open one.
        DeactivateAll();

        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        if (this.gameObject != null)
        {
            this.gameObject.SetActive(true);
        }

        // Content is refreshed only after the object is active.
        this.UpdateUI();
        SetBackgroundPanelActive(true);

        if (this.lockManager != null)
        {
            if (this.DeactivateKeys)
            {
                this.lockManager.SetKeysLocked(true);
            }
        }

        currentPanel = this;
    }

    private void MakeInactive()
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        this.gameObject.SetActive(false);
        SetBackgroundPanelActive(false);

        // Cleared before the keys are unlocked. The unlock happens only if DeactivateKeys is true,
        // mirroring the lock in MakeActive.
        currentPanel = null;

        if (this.lockManager != null)
        {
            if (this.DeactivateKeys)
            {
                this.lockManager.SetKeysLocked(false);
            }
        }
    }

    private void SetBackgroundPanelActive(bool active)
    {
        if (this.DarkBackground)
        {
            // Resources.FindObjectsOfTypeAll also returns inactive objects, which is needed
            // because the backgrounds are hidden while no panel is open.
            foreach (var bg in ExtGameObjectComponents.NN(Resources.FindObjectsOfTypeAll<ModalPanelBackgroundMarker>(), "?"))
            {
                if (bg == null)
                {
                    throw new NullReferenceException(nameof(bg));
                }

                bg.gameObject.SetActive(active);
            }
        }
    }

    private void UpdateButtonHighlight()
    {
        // A null ButtonID means the panel has no linked button and nothing is highlighted.
        var id = this.ButtonID;
        if (id != null)
        {
            if (this == null)
            {
                throw new NullReferenceException("this");
            }

            if (this.gameObject == null)
            {
                throw new NullReferenceException(nameof(this.gameObject));
            }

            // The button stays highlighted exactly while the panel's object is active.
            this.highlighter.SetButtonHighlighted(id, this.gameObject.activeSelf);
        }
    }

    public static void DeactivateAll()
    {
        if (currentPanel != null)
        {
            var panel = currentPanel;
            // An open current panel is closed through ActivatePanel, which also updates its
            // button. Otherwise only the state is reset.
            if (panel.gameObject.activeSelf)
            {
                panel.ActivatePanel();
            }
            else
            {
                panel.MakeInactive();
                panel.UpdateButtonHighlight();
            }
        }
    }

    public void Deactivate()
    {
        DeactivateAll();
    }
}
