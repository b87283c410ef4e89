using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;



[Bind(Bind.From.PrefabInstance, Bind.As.Single, false, "audio/Ambience")]
public class AmbienceInitialiser : MonoBehaviour {
    [NotNull] [Inject] private PlayerSettings settings;
    [NotNull] [Inject] private EverySecondManager everySecondManager;
    [NotNull] [Inject] private AudioClipRepo audioClipRepo;
    [NotNull] private readonly List<AudioSource> ambienceSources = new();
    [CanBeNull] [InjectOptional] private MapInfo map;
    [NotNull] private Dictionary<AudioSource, float> baseVolume = new();
    [CanBeNull] private MapSizeInfo size;
    [NotNull] public GameObject ambienceCoastPrefab;
    [NotNull] public GameObject ambienceCenterPrefab;
    private bool inited;
    private AudioSource a1;
    private AudioSource a2;
    private AudioSource a3;
    private AudioSource a4;
    private AudioSource a5;



    private void Start() {
        StartCoroutine(Init());
    }

    private IEnumerator Init() {
        // Clips must be loaded before any source is created, because PlayTrack looks tracks up in
        // the repo and logs an error when one is missing.
        while (!audioClipRepo.finished) {
            yield return null;
        }
        // Setup runs at most once, so sources are never duplicated.
        if (inited) {
            yield break;
        }
        inited = true;
        // With no prefab assigned, an empty object is used and AddCoastAmbience gives it an
        // AudioSource.
        if (ambienceCenterPrefab == null) {
            ambienceCenterPrefab = new GameObject();
        }
        if (ambienceCoastPrefab == null) {
            ambienceCoastPrefab = new GameObject();
        }
        // The centre source exists only when map info is injected; UpdatePositions skips it
        // otherwise.
        if (map != null) a5 = SetupCenterAmbience();
        a1 = AddCoastAmbience(ambienceCoastPrefab);
        a2 = AddCoastAmbience(ambienceCoastPrefab);
        a3 = AddCoastAmbience(ambienceCoastPrefab);
        a4 = AddCoastAmbience(ambienceCoastPrefab);
        everySecondManager.Register(UpdateVolume, gameObject, "UpdateAmbienceVolume");
        // Positions are applied here only if UpdatePositions already supplied a size; later calls
        // position the sources themselves.
        if (size != null) UpdatePositions(size);
    }

    private void OnEnable() {
        everySecondManager.Register(UpdateVolume, gameObject, "UpdateVolume");
    }

    [NotNull]
    private AudioSource SetupCenterAmbience() {
        if (map == null) throw new NullReferenceException("map");
        var center = AddCoastAmbience(ambienceCenterPrefab);
        if (center == null) throw new NullReferenceException("center");
        if (map == null) throw new NullReferenceException("map");
        var terrainInfo = map!.CI<TerrainInfo>() ?? throw new NullReferenceException("terrainInfo");

        PlayTrack(center, terrainInfo.ambiencetrackcenter);
        return center;
    }

    private void PlayTrack([CanBeNull] AudioSource audioSource, [CanBeNull] string trackName) {
        if (audioSource != null && !string.IsNullOrEmpty(trackName)) {
            var audioClipInfo = audioClipRepo.Get(trackName);
            if (audioClipInfo != null) {
                audioSource.gameObject.name = $"Ambience {trackName}";
                audioSource.clip = audioClipInfo.AudioClips?.First();
                audioSource.volume = audioClipInfo.BaseVolume;

                baseVolume[audioSource] = audioClipInfo.BaseVolume;

                audioSource.loop = true;
                audioSource.rolloffMode = AudioRolloffMode.Linear;
                if (size != null) {
                    // Reach is half the map edge, e.g. size 64 gives 32; with no size yet it stays
                    // at 30.
                    audioSource.maxDistance = (int)size / 2f;
                } else {
                    audioSource.maxDistance = 30f;
                }
                audioSource.Play();
            } else {
                Debug.LogError(new Exception($"Ambience audio clip {trackName} not found."));
            }
        }
    }

    [NotNull]
    private AudioSource AddCoastAmbience([NotNull] GameObject prefab) {
        if (this == null) throw new NullReferenceException("this");
        var s = Instantiate(prefab, transform);
        if (s == null) throw new ArgumentNullException(nameof(s));

        if (!s.HasComponent<AudioSource>()) {
            s.AddComponent<AudioSource>();
        }

        var audios = s.GetComponent<AudioSource>();
        if (audios == null) throw new NullReferenceException("audios");

        PlayTrack(audios, "WaterAmbiance");

        ambienceSources.Add(audios);
        return audios;
    }

    /// <summary>
    /// will move the ambientsound to the right localisation
    /// </summary>
    public void UpdatePositions([NotNull] MapSizeInfo _size) {
        size = _size;
        if (a1 != null && a1.transform != null) {
            // Coast sources sit 8 units in from each corner, e.g. size 64 gives (8,8), (56,8),
            // (8,56), (56,56); the centre gives (32,32).
            a1.transform.position = new Vector3(8, .0f, 8);
        }
        if (a2 != null && a2.transform != null) {
            a2.transform.position = new Vector3((int)size - 8, .0f, 8);
        }
        if (a3 != null && a3.transform != null) {
            a3.transform.position = new Vector3(8, .0f, (int)size - 8);
        }
        if (a4 != null && a4.transform != null) {
            a4.transform.position = new Vector3((int)size - 8, .0f, (int)size - 8);
        }
        if (a5 != null && a5.transform != null) {
            a5.transform.position = new Vector3((int)size / 2f, .0f, (int)size / 2f);
        }
    }
    

    public void UpdateVolume() {
        foreach (var ambienceSource in ambienceSources) {
            // The setting is re-read for each source so one source's base volume never carries
            // into the next.
            float multiplier = settings.Ambience.value;
            if (ambienceSource != null && baseVolume.ContainsKey(ambienceSource)) {
                multiplier *= baseVolume[ambienceSource];
            }

            // Below size 16 the corner insets would cross, so ambience is muted, as it is while no
            // size is known.
            if (size == null || (int)size < 16) {
                multiplier = 0;
            }

            // Example: setting 0.5 and base 0.8 give 0.1 × 0.4 = 0.04.
            ambienceSource.volume = .1f * multiplier;
        }
    }
}
