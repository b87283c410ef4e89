/*
 * Defines the stored description of one named sound and the collection type it is loaded from.
 * AudioClipInfo holds the clip list, centre values and random spreads for volume and pitch, the
 * number of numbered .wav variations, and a playback priority. AudioClipRepo fills AudioClips at
 * load time and passes the other fields to AudioUtil when playing.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
[Documentation("Need type. (e.g. food or drink)", DocumentationAttribute.EInfoType.General)]
public class AudioClipInfo : ComponentInfo
{
    [Documentation("(Internal)", DocumentationAttribute.EInfoType.Unspecified)]
    public List<AudioClip> AudioClips;
    [Documentation("Base level of the volume, between 0-1 (1=100%).", DocumentationAttribute.EInfoType.Unspecified)]
    public float BaseVolume = 1f;
    [Documentation("Random variance of the volume.", DocumentationAttribute.EInfoType.Unspecified)]
    public float VolumeVariance = 0.25f;
    [Documentation("Base level of the pitch.", DocumentationAttribute.EInfoType.Unspecified)]
    public float BasePitch = 1f;
    [Documentation("Random variance of the pitch.", DocumentationAttribute.EInfoType.Unspecified)]
    public float PitchVariance = 0.1f;
    [Documentation("Number of variations.", DocumentationAttribute.EInfoType.Unspecified)]
    public int Variations = 1;
    [Documentation("Priority (lower = more likely to play).", DocumentationAttribute.EInfoType.Unspecified)]
    public int Priority = 100;
    [NotNull, Documentation("Link to where this file is from. (Optional, in case of copyright questions)", DocumentationAttribute.EInfoType.Unspecified)]
    public string Source = "?";
}

public class AudioClipInfoCollection : InfoCollection
{
    public AudioClipInfoCollection([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name)
    {
    }
}
