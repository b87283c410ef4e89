/*
 * Adds a button in mainPanel for each audio clip key, in sorted order. Pressing one fires
 * Signal.SoundEvent with that key, and the UI click sound is suppressed for these buttons.
 */
using UnityEngine;
using System.Linq;
using System;
using Zenject;
using JetBrains.Annotations;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class DebugSoundPanel : ModalPanel
{
    [Inject, NotNull]
    private AudioClipRepo audioClipRepo;

    public GameObject mainPanel;

    public override string ButtonID => null;

    public override void UpdateUI()
    {
        base.UpdateUI();

        foreach (var audioClipInfo in audioClipRepo.Clips.OrderBy((c) => c.Key))
        {
            // Throws at the first clip if mainPanel is unassigned, or at any clip whose key is
            // null.
            if (mainPanel == null)
            {
                throw new NullReferenceException("mainPanel");
            }

            if (audioClipInfo.Key == null)
            {
                throw new NullReferenceException("audioClipInfo.Key");
            }

            uiRepo.ButtonLabelIcon(mainPanel)
              .UIIcon("Right")
              .UIText(audioClipInfo.Key)
              .UIAction(() => signalBus.Fire(new Signal.SoundEvent(audioClipInfo.Key)))
              .UISuppressClickSound();
        }
    }
}
