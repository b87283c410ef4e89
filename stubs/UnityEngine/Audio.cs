// Stand-in for Unity's audio types (AudioClip, AudioSource, ...): they hold their values and play nothing.
namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21 }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
        internal AudioClip() { }
        public bool LoadAudioData() => true;
    }

    // Plays nothing; a clip counts as playing for its length (unscaled seconds) after Play, or until Stop when looping.
    public sealed class AudioSource : Behaviour
    {
        bool m_Playing; float m_Start;
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public int priority = 128;
        public float maxDistance = 500f;
        public float spatialBlend;
        public bool loop;
        public AudioRolloffMode rolloffMode;
        float Elapsed => Time.unscaledTime - m_Start;
        public bool isPlaying => m_Playing && clip != null && (loop || Elapsed < clip.length);
        public float time => isPlaying && clip.length > 0 ? Elapsed % clip.length : 0f;
        public void Play() { m_Playing = true; m_Start = Time.unscaledTime; }
        public void Stop() => m_Playing = false;
    }
}
