/*
 * Saves the running game to a fixed autosave file on every Nth callback from
 * EveryThirdMinuteManager, where N is the Autosave player setting; a value of zero or less turns
 * autosaving off.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, (short)1)]
public class AutoSaver : AbstractSaver
{
    [JetBrains.Annotations.NotNull, Inject]
    private PlayerSettings settings;

    [JetBrains.Annotations.NotNull, Inject]
    private SignalBus signalBus;

    [JetBrains.Annotations.NotNull, Inject]
    private WorldController world;

    [JetBrains.Annotations.NotNull, Inject]
    private Localization localization;

    [JetBrains.Annotations.NotNull, Inject]
    private EveryThirdMinuteManager everyThirdMinuteManager;

    private int x;

    [Inject]
    private void Init()
    {
        everyThirdMinuteManager.Register(CheckAndSave, null, nameof(AutoSaver));
    }

    private void CheckAndSave()
    {
        // The counter advances on every callback, even while saving is skipped; with Autosave at
        // 3, calls 3, 6 and 9 save.
        x++;
        if (world.IsFinished
            && settings.Autosave.value > 0
            && x % settings.Autosave.value == 0)
        {
            Save();
        }
    }

    private void Save()
    {
        // No save is made while the world is unfinished or while it is being left.
        if (!world.IsFinished
            || world.IsLeaving)
        {
        }
        else
        {
            Save(pathLibrary.Directory + "/autosave" + this.extension, "Auto save");
        }
    }
}
