/*
 * Turns sound, work-sound and ambience signals into playback. Initialize subscribes the three
 * handlers and Dispose removes them. Each handler passes its event to OnEvent, which drops events
 * with no name and events that arrive while FocusState.Active is false. Play then checks the
 * AudioCounter limits, registers the play and asks AudioClipRepo to play the sound.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 1, false)]
public class AudioPlayerSystem : IInitializable, System.IDisposable 
{ 
    [Inject, NotNull] private AudioClipRepo audioClipRepo;
    [Inject, NotNull] private AudioCounter audioCounter;
    [Inject, NotNull] private SignalBus signalBus;
    [Inject, NotNull] private PlayerSettings playerSettings;
    
    private void OnEvent([CanBeNull] string name, [CanBeNull] GameObject go, bool ambience, float volume)
    {
        if (name != null && FocusState.Active) Play(name, go, ambience, volume);
    }

    private void Play([NotNull] string name, [CanBeNull] GameObject go, bool ambience, float volume = 1f)
    {
        // Names starting with jingle, in any case, skip both limits but still count toward them
        // through Register.
        if (!(name.ToLower().StartsWith("jingle")))
        {
            if (ambience && !audioCounter.CanPlayAmbience()) return;
            if (!ambience && !audioCounter.CanPlaySound()) return;
        }

        // The play is registered before the lookup, so a missing sound still takes up a slot.
        audioCounter.Register();

        if (audioClipRepo.ContainsClip(name))
        {
            audioClipRepo.Play(name, go, ambience, volume);
        }
        else
        {
            Debug.LogError($"Missing sound: {name}");
        }
    }

    public void Initialize()
    {
        signalBus.Subscribe<Signal.SoundEvent>(OnSound);
        signalBus.Subscribe<Signal.WorkSoundEvent>(OnWorkSound);
        signalBus.Subscribe<Signal.AmbienceEvent>(OnAmbience);
    }

    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.SoundEvent>(OnSound);
        signalBus.TryUnsubscribe<Signal.WorkSoundEvent>(OnWorkSound);
        signalBus.TryUnsubscribe<Signal.AmbienceEvent>(OnAmbience);
    }

    private void OnSound([NotNull] Signal.SoundEvent obj)
    {
        OnEvent(obj.name, obj.origin, false, obj.volume);
    }

    private void OnWorkSound([NotNull] Signal.WorkSoundEvent obj)
    {
        // Work sounds are scaled by the setting divided by 10: a setting of 5 with event volume 1
        // plays at 0.5.
        OnEvent(obj.name, obj.origin, false, obj.volume * playerSettings.WorkSound.value / 10f);
    }

    private void OnAmbience([NotNull] Signal.AmbienceEvent obj)
    {
        OnEvent(obj.name, obj.origin, true, obj.volume);
    }
}
