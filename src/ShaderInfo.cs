using UnityEngine;

/// <summary>
/// Controls different shader effects.
/// </summary>
[System.Serializable]
[Documentation("Controls different shader effects.", DocumentationAttribute.EInfoType.Terrain)]
public class ShaderInfo : ComponentInfo
{
    /// <summary>
    /// Intensity of the ambient occlusion effect.
    /// </summary>
    [Documentation("Intensity of the ambient occlusion effect.")]
    public float AmbientOcclusionIntensity;
    /// <summary>
    /// Radius of the ambient occlusion effect.
    /// </summary>
    [Documentation("Radius of the ambient occlusion effect.")]
    public float AmbientOcclusionRadius;
    /// <summary>
    /// Intensity of the bloom effect.
    /// </summary>
    [Documentation("Intensity of the bloom effect.")]
    public float BloomIntensity;
    /// <summary>
    /// Brightness threshold for the bloom effect.
    /// </summary>
    [Documentation("Brightness threshold for the bloom effect.")]
    public float BloomThreshold;

    /// <summary>
    /// Color of the little environment blocks.
    /// </summary>
    [Documentation("Color of the little environment blocks.")]
    public Color EnvironmentParticleColor;
    /// <summary>
    /// Color temperature.
    /// </summary>
    [Documentation("Color temperature.")]
    public float ColorTemperature = 5f;
    
    /// <summary>
    /// Time between rain.
    /// </summary>
    [Documentation("Time between rain.")]
    public float RainTimeBetween= 500;
    /// <summary>
    /// Duration of rain.
    /// </summary>
    [Documentation("Duration of rain.")]
    public float RainDuration = 50;
    /// <summary>
    /// Time to transition between rain and no rain.
    /// </summary>
    [Documentation("Time to transition between rain and no rain.")]
    public float RainTransitionTime= 10;
    /// <summary>
    /// Average time between lightning.
    /// </summary>
    [Documentation("Average time between lightning.")]
    public float RainTimeBetweenLightning = 8;
}
