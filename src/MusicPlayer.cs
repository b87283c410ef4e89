/*
 * Plays background music on a persistent AudioSource from one coroutine, Player. It picks a
 * playlist from combat, day or night and terrain, then loops: choose a clip, fade in, hold while
 * Play's conditions hold, fade out, pause. A static list of instances makes sure only the latest
 * activated player keeps playing, since Activate stops the others. The volume follows
 * targetvolume, which SetVolume sets.
 */
using JetBrains.Annotations;
using NotNull = JetBrains.Annotations.NotNullAttribute;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, false, "audio/Music", null, 23, true)]
public class MusicPlayer : MonoBehaviour, IInitializable, IDisposable {

    [NotNull]
    public List<AudioClip> clipsDaytime = new List<AudioClip>();
    [NotNull]
    public List<AudioClip> clipsDaytimeDesert = new List<AudioClip>();
    [NotNull]
    public List<AudioClip> clipsNighttime = new List<AudioClip>();
    [NotNull]
    public List<AudioClip> clipsCombat = new List<AudioClip>();

    public float timeBetweenTracks = 2f;
    public float fadetime = 0.5f;
    public float combatFadeFactor = 5;
    public float targetvolume;

    public float minimumTimePerTrack = 150f;

    [InjectOptional] private DayNight daynight;
    [InjectOptional] private CombatWatchdog combatWatchdog;
    [InjectOptional] private TerrainInfo terrainInfo;
    [InjectOptional] private CustomMusicRepo customMusicRepo;

    private List<AudioClip> currentPlaylist;

    /// <summary>
    /// Shared by all instances, so every player can stop the others.
    /// </summary>
    [NotNull] private readonly static List<MusicPlayer> playingInstances = new List<MusicPlayer>();

    /// <summary>
    /// Prevent playing the same song twice in a row.
    /// </summary>
    private AudioClip lastplayed;

    private bool inited;

    private bool stopped;

    [Inject]
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    private void Init() {
        // A repeated injection, such as the one Reinitialize queues, does not run this body again.
        if (inited) { return; }
        inited = true;
        
    }
    private void OnDisable() {
        if (audiosource != null) {

            audiosource.Stop();
        }
    }

    [NotNull] [Inject] private SignalBus signalBus;


    [CanBeNull] private AudioSource audiosource;

    [NotNull] [Inject]
    private NextFrameManager5 nextFrameManager5;

    // Start is called before the first frame update
    void Start() {
        // don't use [Inject] here
        // The first start is called before the OptionRepo and other config things are loaded from Resources
        var m = gameObject.GetComponent<AudioSource>();
        if (m == null) { throw new ArgumentNullException("audioSource"); }
        audiosource = m;

        // Player runs for the whole lifetime; DontDestroyOnLoad keeps the music going across scene
        // loads.
        WelmeraThreadDispatcher.Register(Player());
        DontDestroyOnLoad(gameObject);
        Activate();

        if (!playingInstances.Contains(this)) {
            playingInstances.Add(this);
        }
    }

    public void SetVolume(int i) {
        // With step 0.075 a setting of 10 gives 0.75.
        targetvolume = 0.075f * i;
        UpdateVolume();
    }

    public void Activate() {
        stopped = false;
        if (!playingInstances.Contains(this)) {
            playingInstances.Add(this);
        }
        foreach (var m in playingInstances.Where(m => m != this)) {
            m.Stop();
        }
    }
    void Stop() {
        stopped = true;
        // The stopped flag makes Play stop holding and keeps Player from starting a new clip,
        // while this fade silences the current one.
        WelmeraThreadDispatcher.Register(FadeOut(1));
    }

    [NotNull]
    private IEnumerator FadeOut(float factor) {

        while (audiosource != null && audiosource.volume > 0) {

            // Volume drops by factor / fadetime per second of real time: with fadetime 0.5 and
            // factor 1, a volume of 0.75 reaches zero in 0.375 s; the combat factor of 5 makes it
            // five times faster.
            audiosource.volume -= Time.unscaledDeltaTime / fadetime * factor;

            yield return null;
        }
        if (audiosource != null) {
            audiosource.Stop();
        }
    }
    [NotNull]
    private IEnumerator FadeIn(float factor) {
        while (audiosource != null && audiosource.volume < targetvolume) {
            audiosource.volume += Time.unscaledDeltaTime / fadetime * factor;
            yield return null;
        }
    }


    [Pure]
    private float ClipLength([CanBeNull] AudioSource asource) {
        if (asource == null) { return 0; }
        if (asource.clip == null) { return 0; }
        return asource.clip.length;
    }
    [NotNull]
    private IEnumerator Play() {
        var startTime = Time.unscaledTime;
        while (TracksToPlay()==currentPlaylist
            &&!stopped
            &&audiosource!=null
            &&(
                currentPlaylist==clipsCombat
                ||(Time.unscaledTime < startTime + minimumTimePerTrack)
                ||((audiosource.time % ClipLength(audiosource) < ClipLength(audiosource) - 10)))) {
            // Checked about once per second, which also applies volume changes made meanwhile.
            UpdateVolume();

            var waitUntil = Time.time + 1;
            while (Time.time < waitUntil) {
                yield return null;
            }
        }
    }

    private void UpdateVolume() {
        var focusState = FocusState.Active;
        if (audiosource != null) {
            audiosource.volume = 
                focusState? targetvolume:0;
        }
    }

    [NotNull] [Pure]        
    private List<AudioClip> TracksToPlay() {
        List<AudioClip> ret;
        // If day and night or combat tracking is not injected, only the daytime list is used.
        if (daynight == null || combatWatchdog == null) {
            ret = clipsDaytime;
        } else if (combatWatchdog.IsInCombat) {
            ret = clipsCombat;
        } else if (daynight.IsDayTime) {
            if (terrainInfo != null && terrainInfo.MusicPlaylist!=null) {
                // The match ignores case, so "Desert" and "desert" both choose the desert list;
                // any other name falls back to daytime.
                switch(terrainInfo.MusicPlaylist.ToLower()) {
                    case "desert":
                        ret = clipsDaytimeDesert;
                        break;
                    default:
                        ret = clipsDaytime;
                        break;
                }
            } else {
                ret = clipsDaytime;
            }
        } else {
            ret = clipsNighttime;
        }
        return ret;
    }


    /// <summary>
    /// Nested enumerators are stepped here by hand, so the whole cycle runs as one coroutine
    /// registered once in Start.
    /// </summary>
    private IEnumerator Player() {
        yield return null;
        while (true) {
            currentPlaylist = TracksToPlay();

            var playable = currentPlaylist.Where(c=>c!=lastplayed);
            var rclip = playable.RandomOrDefault();
            // If every clip was excluded as the last one played, for example in a one-track
            // playlist, the first clip is replayed.
            var clip = rclip != null ? rclip : currentPlaylist.FirstOrDefault();
            if (clip != null && !stopped) {
                StartNextSong(clip);
                var taskFadeIn = FadeIn(TracksToPlay() == clipsCombat ? combatFadeFactor : 1);
                while (taskFadeIn.MoveNext()) {
                    yield return null;
                }
                var taskPlay = Play();
                while (taskPlay.MoveNext()) {
                    yield return null;
                }
                var taskFadeOut = FadeOut(TracksToPlay() == clipsCombat ? combatFadeFactor : 1);
                while (taskFadeOut.MoveNext()) {
                    yield return null;
                }
                if (TracksToPlay() != clipsCombat) {
                    yield return new WaitForSeconds(timeBetweenTracks);
                }
            } else {
                // Empty playlist or stopped: check again after about one second.
                var waitUntil = Time.time + 1;
                while (Time.time < waitUntil) {
                    yield return null;
                }
            }
        }
    }

    private void StartNextSong([NotNull] AudioClip next) {
        if (audiosource == null) { return; }
        lastplayed = next;
        audiosource.clip = next;
        // Starting at zero volume lets FadeIn ramp up; looping keeps the clip going while Play
        // holds it past its end.
        audiosource.volume = 0;
        audiosource.loop = true;
        audiosource.Play();
    }

    public void Initialize() {
        signalBus.Subscribe<Signal.LoadingPhaseChanged>(Reinitialize);
    }


    private void Reinitialize() {
        // Queues injection for the next frame after each loading phase change, which lets the
        // optional fields used by TracksToPlay be set anew.
        nextFrameManager5.Register(() => this.Inject());
    }

    public void Dispose() {
        signalBus.TryUnsubscribe<Signal.LoadingPhaseChanged>(Reinitialize);

    }
}
