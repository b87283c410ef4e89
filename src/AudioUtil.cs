/*
 * Plays one randomly chosen clip from a list on an AudioSource, applying random volume and pitch
 * spread and the player's volume settings. The public _Play chooses the host object and handles
 * culling. GetFreeAudioSource reuses an idle AudioSource on that object or adds a new one. The
 * private _Play then configures the source and starts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
class AudioUtil
{
    [Inject(Optional = true)] private WorldController worldController;
    [Inject, NotNull] private PlayerSettings settings;

    [NotNull]
    private AudioSource GetFreeAudioSource([NotNull] GameObject go)
    {
        var sources = go.GetComponents<AudioSource>();
        // A playing source is never interrupted; the object gets another AudioSource instead.
        var source = sources?.FirstOrDefault(aa => aa != null && !aa.isPlaying);

        if (source == null) {
            var score = go.AddComponent<AudioSource>();
            if (score == null) throw new ArgumentNullException("addComponent");
            source = score;
            return score;
        }
        return source;
    }
    
    public void _Play([NotNull] List<AudioClip> audioClips, [CanBeNull] GameObject go, bool ambience, float baseVolume, float volumeVariation, float basePitch, float pitchVariation, int priority)
    {
        if (audioClips == null) throw new ArgumentNullException(nameof(audioClips));

        var local = go != null; // Meaning this sound is local to some object and should utilize culling, UI sounds for example are not local.
        if (go != null && go.transform != null)
        {
            if (!ExtGameObject.IsVisible(go.transform)) return; // Cull the sound if the origin is not rendered.
        }
        if (go == null && worldController != null) go = worldController.gameObject; // i.e. ambiences

        // With no origin and no WorldController, the sound is skipped without any message.
        if (go != null)
        {   
            _Play(GetFreeAudioSource(go), local, ambience, audioClips, baseVolume, volumeVariation, basePitch, pitchVariation, priority);
        }
    }
    
    private void _Play([NotNull] AudioSource source, bool local, bool ambience, [NotNull] List<AudioClip> clips, float baseVolume, float volumeVariation, float basePitch, float pitchVariation, int Priority)
    {
        if (clips == null) throw new NullReferenceException(nameof(clips));

        if (clips.Any())
        {
            source.clip = clips.RandomOrDefault();

            // Volume is the base plus or minus half the variance, times a tenth of the matching
            // setting: base 1, variance 0.25 and setting 10 give a value between 0.875 and 1.125.
            source.volume = ((UnityEngine.Random.value - 0.5f) * volumeVariation + baseVolume) * (0.1f * (ambience ? settings.Ambience.value : settings.Sound.value));
            // Pitch likewise varies by half the variance either way, for example 1 ± 0.05 with the
            // default values.
            source.pitch = basePitch + (UnityEngine.Random.value - 0.5f) * pitchVariation;
            source.priority = Priority;
            
            // Only sounds with an origin object get full 3D positioning, fading linearly to
            // silence at 60 units.
            if (local)
            {
                source.maxDistance = 60f;
                source.rolloffMode = AudioRolloffMode.Linear;
                source.spatialBlend = 1f;
            }
            source.Play();
        }
        else
        {
            Debug.LogException(new Exception("No clips in collection."));
        }
    }
}
