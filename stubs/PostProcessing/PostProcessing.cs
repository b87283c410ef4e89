// Stand-in for Unity's Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing): settings keep their values; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class ParameterOverride { }
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;
    }
    public sealed class FloatParameter : ParameterOverride<float> { }
    public sealed class BoolParameter : ParameterOverride<bool> { }
    public enum AmbientOcclusionQuality { Lowest, Low, Medium, High, Ultra }
    public sealed class AmbientOcclusionQualityParameter : ParameterOverride<AmbientOcclusionQuality> { }

    public abstract class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };
    }
    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
        public AmbientOcclusionQualityParameter quality = new AmbientOcclusionQualityParameter { value = AmbientOcclusionQuality.Medium };
        public FloatParameter intensity = new FloatParameter(), radius = new FloatParameter { value = 0.25f };
    }
    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter(), threshold = new FloatParameter { value = 1 };
    }
    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter postExposure = new FloatParameter(), contrast = new FloatParameter(),
            saturation = new FloatParameter(), temperature = new FloatParameter();
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        readonly List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        /// <summary>The profile holds every effect the game asks for: a missing one is added with its defaults.</summary>
        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (var s in settings) if (s is T t) return t;
            // A missing effect is created and stored here, whereas the package's GetSetting
            // returns null for an effect the profile lacks and leaves adding to AddSettings.
            var n = CreateInstance<T>();
            settings.Add(n);
            return n;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        PostProcessProfile m_Profile;
        public PostProcessProfile profile => m_Profile ??= ScriptableObject.CreateInstance<PostProcessProfile>();
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
        public Antialiasing antialiasingMode;
    }
}
