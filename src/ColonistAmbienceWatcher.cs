/*
 * Fades an ambience sound in with the number of visible player colonists. Injection registers
 * Check with EverySecondManager, so once a second it counts colonists, sets targetvolume and moves
 * the object to the camera; Update eases the AudioSource volume toward that target every frame.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ColonistAmbienceWatcher : MonoBehaviour {
    public static ColonistAmbienceWatcher instance;

    [Inject] [NotNull] private FactionUtil factionUtil;

    [Inject] [NotNull] private Camera camera;
    [Inject] [NotNull] private PlayerSettings settings;
    [CanBeNull] private AudioSource audioSource;


    public float maxVolume = 0.5f;
    public float factorPerColonist = 0.1f;

    private float targetvolume;

    [Inject]
    private void Init([NotNull] EverySecondManager everySecond) {
        instance = this;
        audioSource = GetComponent<AudioSource>();
        everySecond.Register(Check, gameObject, "ColonistAmbienceWatcher");
    }

    private void Check() {
        var count = factionUtil.All(Faction.Player).Count(e => e != null && e.type.Colonist && e.transform != null && e.transform.IsVisible());
        // With factorPerColonist 0.1 and maxVolume 0.5, three colonists give min(0.3, 0.5) × 0.1 =
        // 0.03 and ten hit the cap, 0.5 × 0.1 = 0.05, each then scaled by the VoiceAmbience
        // setting.
        targetvolume = Mathf.Min(factorPerColonist * count, maxVolume) * 0.1f * settings.VoiceAmbience.value;

        if (FocusState.Active) targetvolume = 0;

        if (camera == null) throw new NullReferenceException("camera");
        if (camera.transform == null) throw new NullReferenceException("camera.transform");
        if (transform == null) throw new NullReferenceException("transform");
        this.transform.position = camera.transform.position;
    }

    public void Update() {
        if (audioSource != null) {
            // Using Time.deltaTime as the Lerp fraction closes only part of the gap each frame, so
            // volume glides toward the target instead of jumping.
            audioSource.volume = Mathf.Lerp(audioSource.volume, targetvolume, Time.deltaTime);
        }
    }
}
