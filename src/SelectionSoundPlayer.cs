/*
 * Plays a selection sound: on each SelectionChanged signal, if the selected object has meta and
 * its type names a non-empty SoundOnSelect, it fires a SoundEvent with that name. Null signals,
 * null objects and types without a sound are ignored.
 */
using JetBrains.Annotations;
using System;
using System.Linq;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class SelectionSoundPlayer : IDisposable {

    [NotNull] [Inject] private SignalBus signalBus;

    [Inject]
    private void Init() {
        signalBus.Subscribe<Signal.SelectionChanged>(OnSelectionChanged);
    }
    public void Dispose() {
        signalBus.TryUnsubscribe<Signal.SelectionChanged>(OnSelectionChanged);
    }
    
    private void OnSelectionChanged([CanBeNull] Signal.SelectionChanged sc) {
        if (sc != null) {
            var go = sc.gameObject;
            if (go != null && go.HasMeta()) {
                var type = go.GetObjectType();
                if (!string.IsNullOrEmpty(type.baseInfo.SoundOnSelect)) {
                    signalBus.Fire(new Signal.SoundEvent(type.baseInfo.SoundOnSelect));
                }
            }
        }
    }
}
