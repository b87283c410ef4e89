/*
 * Loads custom music tracks declared by mod data and splices them into the music player's
 * playlists. LoadMusic walks every data container's CustomMusicInfo entries, builds a local file
 * URL from the owning mod's directory, and starts one coroutine per track. Each coroutine fetches
 * the file as an Ogg Vorbis clip and hands it to AddClipToLists. Loaded clips accumulate in
 * customClips and already stripped playlists accumulate in purged, across all tracks and
 * coroutines. When no MusicPlayer is injected, clips are loaded and recorded but placed in no
 * playlist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true, null, null, 3, false)]
public class CustomMusicRepo : MonoBehaviour
{
    [Inject, NotNull]
    private DataRepo dataRepo;
    
    [InjectOptional]
    private MusicPlayer musicPlayer;
    
    /// <summary>
    /// Playlists whose built-in tracks have already been removed, compared by list reference
    /// because List does not override Equals.
    /// </summary>
    [NotNull]
    private readonly List<List<AudioClip>> purged = new List<List<AudioClip>>();

    /// <summary>
    /// Clips loaded by this repo, kept when a playlist's built-in tracks are removed.
    /// </summary>
    [NotNull]
    private readonly HashSet<AudioClip> customClips = new HashSet<AudioClip>();

    /// <summary>
    /// Returns right after starting the coroutines, so clips join playlists later, in the order
    /// their loads finish rather than in data order.
    /// </summary>
    public void LoadMusic()
    {
        foreach (DataInfo dataInfo in dataRepo.DataContainers)
        {
            foreach (CustomMusicInfo musicInfo in dataInfo.CIs<CustomMusicInfo>())
            {
                // Containers without a registered source mod are skipped, because the file path
                // needs that mod's directory.
                if (!dataRepo.Sources.ContainsKey(dataInfo)) continue;

                UserModInfoCollection mod = dataRepo.Sources[dataInfo];
                // A source entry that is present but null throws here and ends the whole loop, so
                // later tracks are not started.
                if (mod == null) throw new NullReferenceException(nameof(mod));
                if (musicInfo.Filename == null) throw new NullReferenceException(nameof(musicInfo.Filename));
                
                Debug.Log("Loading custom music track " + musicInfo.Filename + " from " + mod.Directory + ".");
                // The mod directory and filename are joined into a file URL so that
                // UnityWebRequest can read the local file.
                string path = "file:///" + Path.Combine(mod.Directory, musicInfo.Filename);
                StartCoroutine(GetAndStoreMusicClip(path, musicInfo));
            }
        }
    }

    private IEnumerator GetAndStoreMusicClip([NotNull] string filename, [NotNull] CustomMusicInfo musicInfo)
    {
        // Waits one frame before requesting, so no request starts inside the LoadMusic call
        // itself.
        yield return null;
        if (filename == null) throw new ArgumentNullException(nameof(filename));
        using (UnityWebRequest? www = UnityWebRequestMultimedia.GetAudioClip(filename, AudioType.OGGVORBIS)
            .NN("?"))
        {
            // Suspends the coroutine until the request has finished.
            yield return www.Send();
            
            if (www.isNetworkError)
            {
                // On a network error the track is only logged, and nothing is added to any list.
                Debug.Log("error loading sound " + filename + ": " + www.error);
            }
            else
            {
                try
                {
                    AudioClip? myClip = DownloadHandlerAudioClip.GetContent(www);
                    if (myClip == null) throw new NullReferenceException(nameof(myClip));
                    // Audio data is loaded before the clip is handed to the playlists.
                    myClip.LoadAudioData();
                    AddClipToLists(musicInfo, myClip);
                }
                catch (Exception e)
                {
                    // Any failure while decoding or adding this clip is logged with the file path
                    // and affects only this track.
                    Debug.LogException(new Exception("Error loading clip " + filename, e));
                }
            }
        }
    }

    private void AddClipToLists([NotNull] CustomMusicInfo musicInfo, [NotNull] AudioClip myClip)
    {
        Debug.Log("Successfully loaded " + musicInfo.Filename);
        // Recording each clip here is what lets a later purge keep the custom tracks from earlier
        // loads.
        customClips.Add(myClip);
        if (musicPlayer != null)
        {
            // A track can be flagged for any of daytime, nighttime and combat, and it is then
            // added to each matching playlist.
            if (musicInfo.PlayAtDaytime)
            {
                // Daytime tracks go into both the normal and the desert daytime playlists, and
                // each of those is purged separately.
                if (musicInfo.RemoveVanillaMusic) PurgeIfNecessary(musicPlayer.clipsDaytime);
                if (musicInfo.RemoveVanillaMusic) PurgeIfNecessary(musicPlayer.clipsDaytimeDesert);
                musicPlayer.clipsDaytime.Add(myClip);
                musicPlayer.clipsDaytimeDesert.Add(myClip);
            }
            if (musicInfo.PlayAtNighttime)
            {
                if (musicInfo.RemoveVanillaMusic) PurgeIfNecessary(musicPlayer.clipsNighttime);
                musicPlayer.clipsNighttime.Add(myClip);
            }
            if (musicInfo.PlayInCombat)
            {
                if (musicInfo.RemoveVanillaMusic) PurgeIfNecessary(musicPlayer.clipsCombat);
                musicPlayer.clipsCombat.Add(myClip);
            }
        }
    }

    /// <summary>
    /// Removes the built-in tracks from a playlist only the first time it is seen; later calls
    /// with the same list do nothing.
    /// </summary>
    private void PurgeIfNecessary([NotNull] List<AudioClip> clips)
    {
        if (purged.Contains(clips)) return;
        // Example: a playlist holding two built-in clips and one earlier custom clip keeps only
        // the custom one.
        clips.RemoveAll(clip => !customClips.Contains(clip));
        purged.Add(clips);
    }
}
