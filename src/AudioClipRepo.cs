/*
 * Loads every sound definition at startup, keeps them in a lookup keyed by lower-cased name, and
 * plays them on request. Start asks the AssetLoader for all AudioClipInfoCollection assets and
 * passes each to AddToRepo. AddToRepo registers the definition at once and starts one coroutine
 * per variation, which fetches that variation's .wav file into the definition's shared clip list.
 * Play looks a name up and hands the clip list and tuning values to AudioUtil.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true, null, null, 63, false)]
public class AudioClipRepo : MonoBehaviour
{
    // Mapping of clips by friendly names.
    [NotNull] public readonly Dictionary<string, AudioClipInfo> Clips = new Dictionary<string, AudioClipInfo>();
    [Inject, NotNull] private AudioUtil audioUtil;
    [Inject, NotNull] private AssetLoader assetLoader;
    public bool finished;

    private void Start()
    {
        if (assetLoader == null) throw new NullReferenceException(nameof(assetLoader));
        assetLoader.LoadAll<AudioClipInfoCollection>(obj => AddToRepo(obj, false));
        // finished turns true after a fixed five seconds, whether or not the clip coroutines have
        // completed.
        StartCoroutine(MarkAsFinished());
    }

    public IEnumerator MarkAsFinished()
    {
        yield return new WaitForSeconds(5f);
        finished = true;
    }

    public void AddToRepo([CanBeNull] AudioClipInfoCollection obj, bool extend)
    {
        if (obj == null) return;
        var key = obj.name.ToLower();
        // With extend set, a definition with the same name replaces the old one; without it,
        // Dictionary.Add below throws on a duplicate name.
        if (extend && Clips.ContainsKey(key)) Clips.Remove(key);
        var nn = obj.CINN<AudioClipInfo>();
        nn.AudioClips = new List<AudioClip>();
        for (var i = 0; i < nn.Variations; i++) {

            var dir = Path.GetDirectoryName(obj.basefilename);
            // Variation files sit next to the definition and are numbered from 1: a base file
            // Sounds/step.json with Variations 3 yields step1.wav, step2.wav and step3.wav in
            // Sounds.
            var filename = Path.GetFileNameWithoutExtension(obj.basefilename) + (i + 1) + ".wav";
            var resultPath = Path.Combine(dir, filename);
            var resultURL = "file:///" + resultPath;
            
            // Every coroutine appends to the same list, so clips arrive in completion order, and a
            // failed load leaves the list shorter.
            StartCoroutine(GetAndStoreAudioClip(resultURL, nn.AudioClips));
        }

        Clips.Add(key, nn);
    }

    private IEnumerator GetAndStoreAudioClip([NotNull] string filename, [NotNull] List<AudioClip> audioClips)
    {
        // Defers the work by one frame, so the argument checks below run only when the coroutine
        // first resumes.
        yield return null;

        if (filename == null) throw new ArgumentNullException(nameof(filename));
        if (audioClips == null) throw new ArgumentNullException(nameof(audioClips));

        using (var www = UnityWebRequestMultimedia.GetAudioClip(filename, AudioType.WAV).NN("?"))
        {
            yield return www.Send();

            if (www.isNetworkError)
            {
                Debug.Log("error loading sound " + filename + ": " + www.error);
            }
            else
            {
                try
                {
                    var myClip = DownloadHandlerAudioClip.GetContent(www);
                    if (myClip == null) throw new NullReferenceException(nameof(myClip));
                    myClip.LoadAudioData();
                    
                    audioClips.Add(myClip);
                }
                catch (Exception e)
                {
                    Debug.LogException(new Exception("Error loading clip " + filename, e));
                }

            }
        }
    }

    [CanBeNull]
    public AudioClipInfo Get([NotNull] string clipname)
    {
        return Clips.SafeGetByKey(clipname.ToLower());
    }

    public bool ContainsClip([NotNull] string clipname)
    {
        return Clips.ContainsKey(clipname.ToLower());
    }

    public void Play([NotNull] string audioName, [CanBeNull] GameObject go, bool ambience, float volume)
    {
        if (audioName == null) throw new ArgumentNullException(nameof(audioName));
        if (!ContainsClip(audioName))
        {
            Debug.LogException(new Exception("Clip " + audioName + " not loaded."));
            return;
        }

        // Lookups lower-case the name, so Play, Get and ContainsClip match the keys built in
        // AddToRepo regardless of case.
        var clip = Clips[audioName.ToLower()];
        if (clip == null) throw new NullReferenceException("clip null for " + audioName);
        if (clip.AudioClips == null) throw new NullReferenceException("clip.audioClip");
        // Ambience always plays at priority 999 instead of the clip's own Priority, and the
        // caller's volume multiplies BaseVolume.
        audioUtil._Play(clip.AudioClips, go, ambience, (clip.BaseVolume * volume), clip.VolumeVariance, clip.BasePitch, clip.PitchVariance, ambience ? 999 : clip.Priority);
    }
}
