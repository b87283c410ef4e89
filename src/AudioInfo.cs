/*
 * Holds the settings for a semi-random sound emitter; InstantiationType makes AudioEveryCC the
 * component built from it, which reads these fields on each pass of its loop.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation(DocumentationAttribute.EInfoType.Scenery, "Play an audioclip in a semi-random interval.")]
public class AudioInfo : ComponentInfo
{
    public override Type InstantiationType => typeof(AudioEveryCC);

    /// <summary>
    /// Base wait between plays; AudioEveryCC passes it through PlusMinus50Percent before each wait.
    /// </summary>
    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Interval in seconds.")]
    public float Interval = 20;

    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Volume.")]
    public float Volume = 1.0f;

    /// <summary>
    /// When false, playback pauses while rain is at least 0.25.
    /// </summary>
    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Play at raintime.")]
    public bool ActiveWhenRaining = true;

    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Name of the (built-in) audio clips that are to be played at daytime (comma-separated).")]
    public string ClipsDaytime;

    /// <summary>
    /// Also used when no day/night cycle is available.
    /// </summary>
    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Name of the (built-in) audio clips that are to be played at nighttime (comma-separated).")]
    public string ClipsNighttime;

    /// <summary>
    /// Chooses AmbienceEvent over SoundEvent when fired.
    /// </summary>
    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Count as ambience (for volume setting).")]
    public bool Ambience = true;

    [Documentation(DocumentationAttribute.EInfoType.Unspecified, "Probability to spawn this audio effect. Note: Every component and audio source costs performance. Therefore it makes sense to set this to less than 1 for non-critical objects like trees.")]
    public float SpawnChance = 1;
}
