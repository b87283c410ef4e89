/*
 * Drives rain effects from the rain field (0 to 1): cloud shadows, post-process exposure,
 * saturation and contrast, rain audio, particles, the daylight multiplier, lightning flashes and
 * watering of farmland. Init, run during injection, fetches the camera's ColorGrading settings and
 * registers ResetLightning on the every-fifth-second manager. Each Update either reapplies the
 * rain-dependent settings when rain has moved, or on steady frames rolls for lightning. A flash
 * raises exposure, and EndFlash restores it on the next frame.
 */
using System.Collections.Generic;
using EntroPi;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class WeatherController : MonoBehaviour
{
    [Inject] [NotNull] private RainParticleEffect particleEffect;
    [Inject] [NotNull] private ShaderInfo shaderInfo;
    [Inject] [NotNull] private PlayerSettings settings;
    [Inject] [NotNull] private DayNight dayNight;
    [Inject] [NotNull] private SignalBus signalBus;
    [Inject] [NotNull] private CameraController cameraController;
    [Inject] [NotNull] [ItemNotNull] private List<FarmLandCC> farmland;
    [Inject] [NotNull] private NextFrameManager nextFrameManager;
    [Inject] [NotNull] private EveryFifthSecondManager everyFifthSecond;

    /// <summary>
    /// Holds the rain value last applied. It starts at -1 so the first Update after Init always
    /// applies settings, since any rain from 0 to 1 differs from it by at least 1.
    /// </summary>
    private float prain = -1f;
    [Range(0f, 1f)] public float rain;

    [Inject]
    private void Init()
    {
        // Throws unless the camera controller has a PostProcessVolume with ColorGrading and
        // rainAudioSource is assigned in the inspector, so these must exist before injection.
        var ppb = ((Component) cameraController).GetComponent<PostProcessVolume>()?.profile;
        if(ppb == null)
            throw new System.NullReferenceException("ppb");
        colorGradingProfile = ppb.GetSetting<ColorGrading>();
        if (colorGradingProfile == null)
            throw new System.NullReferenceException("colorGradingProfile");
        if (rainAudioSource == null)
            throw new System.NullReferenceException("rainAudioSource");
        if (particleEffect == null)
            throw new System.NullReferenceException("particleEffect");
        if (colorGradingProfile.postExposure != null)
            baseLightExposure = colorGradingProfile.postExposure.value;
        
        everyFifthSecond.Register(ResetLightning, gameObject, "Reset lightning");
        
        cloudShadows = FindObjectOfType<CloudShadows>();

        // Update does nothing until this point has been reached.
        inited = true;
    }

    public float baseLightExposure = -1f;

    private void ResetLightning()
    {
        if(colorGradingProfile != null)
        if (colorGradingProfile.postExposure != null)
            colorGradingProfile.postExposure.value = 0.1f * settings.Brightness.value + 0.5f - 0.5f * rain;
    }

    private bool inited;
    private CloudShadows cloudShadows = null;
    public AudioSource rainAudioSource;
    private ColorGrading colorGradingProfile;

    private void Update()
    {
        if (!inited)
            return;

        // Changes of 0.01 or less are ignored. Lightning and the daylight multiplier update only
        // on frames where rain was steady.
        if (System.Math.Abs(rain - prain) > 0.01f)
            UpdateRainIntensity();
        else
            UpdateLightning();

        // Above half rain, each field gains 0.1 water per second of game time.
        if (rain > 0.5f)
        {
            foreach (var fl in farmland)
                fl.AddWater(0.1f * Time.deltaTime);
        }
    }

    private void UpdateLightning()
    {
        // Strike chance per frame is deltaTime / RainTimeBetweenLightning, averaging one strike
        // per that many seconds. With 20 seconds and a 0.02 second frame, the chance is 0.001 per
        // frame.
        if (rain > 0.9f && Random.value < Time.deltaTime / shaderInfo.RainTimeBetweenLightning)
        {
            signalBus.Fire(new Signal.SoundEvent("Thunder"));
            if(colorGradingProfile != null)
            if (colorGradingProfile.postExposure != null)
            {
                // A flash adds 3 to exposure for one frame; EndFlash restores it on the next frame.
                colorGradingProfile.postExposure.value += 3f;
                nextFrameManager.Register(EndFlash);
            }

        }

        if(colorGradingProfile != null)
        if (colorGradingProfile.postExposure != null)
            dayNight.intensityWeatherMultiplier = 1f - rain;

    }

    /// <summary>
    /// Restores the rain-adjusted exposure that ResetLightning applies.
    /// </summary>
    private void EndFlash()
    {
        // Skips the restore if the component was destroyed before the next frame.
        if(this != null)
        ResetLightning();
    }

    private void UpdateRainIntensity()
    {
        UpdateClouds();
        UpdatePPB();
        if (rainAudioSource != null)
            rainAudioSource.volume = Mathf.Clamp01(Mathf.Lerp(-0.5f, 1f, rain)) * (0.1f * settings.Ambience.value);
        if (particleEffect != null)
            particleEffect.SetIntensity(Mathf.Clamp01(Mathf.Lerp(-0.75f, 1f, rain)));
        prain = rain;
    }

    private void UpdateClouds()
    {
        if (cloudShadows != null)
        {
            cloudShadows.CoverageModifier = Mathf.Lerp(-0.05f, 0.2f, rain);
            cloudShadows.SpeedMultiplier = Mathf.Lerp(1f, 4f, rain);
        }
    }

    private void UpdatePPB()
    {
        if( colorGradingProfile != null)
        {
            if (colorGradingProfile.postExposure != null)
                colorGradingProfile.postExposure.value = Mathf.Lerp(0.1f * settings.Brightness.value + 0.5f, 0.1f * settings.Brightness.value + 0.5f - 0.5f, rain);
            if (colorGradingProfile.saturation != null)
                colorGradingProfile.saturation.value = Mathf.Lerp(10f, -30f, rain);
            if (colorGradingProfile.contrast != null)
                colorGradingProfile.contrast.value = Mathf.Lerp(15f, -10f, rain);
        }
    }
}
