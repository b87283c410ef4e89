/*
 * Blends post-processing settings across the map. On each callback from the every-second manager
 * it maps the camera target's z position to a point from 0 to 1. It weights every ShaderInfo entry
 * by how close that entry's evenly spaced slot lies to the point, and writes the weighted averages
 * into the ambient occlusion, bloom and color grading settings of the camera's post-process
 * profile. Init must run first, because it registers the update and caches those settings. Any
 * setting missing from the profile is left unchanged.
 */
using JetBrains.Annotations;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, lazy: false, scene: Bind.ScenesWithObjects)]
public class ShaderController {
    [Inject, NotNull]
    CameraController cameraController;

    [Inject, NotNull]
    MapInfo mapInfo;

    [Inject, NotNull]
    MapSizeInfo mapSize;

    [Inject, NotNull]
    CameraTarget cameraTarget;

    [Inject(Optional = true)]
    [CanBeNull]
    private DayNight dayNight;


    [CanBeNull]
    PostProcessProfile profile;




    [CanBeNull]
    AmbientOcclusion ao;
    [CanBeNull]
    Bloom bloom;
    [CanBeNull]
    ColorGrading colorGrading;



    [Inject]
    void Init([NotNull] EverySecondManager everySecondManager) {

        // Register update
        everySecondManager.Register(Update, null, "ShaderUpdate");

        // If the camera has no PostProcessVolume, profile and all three settings stay null, so
        // Update still runs its sums but writes nothing.
        profile = cameraController.GetComponent<PostProcessVolume>()?.profile;
        if (profile != null) {
            ao = profile.GetSetting<AmbientOcclusion>();
            bloom = profile.GetSetting<Bloom>();
            colorGrading = profile.GetSetting<ColorGrading>();
        }

    }

    void Update() {

        if (cameraTarget == null) {
            return;
        }

        // Fraction of the map along z, stretched so that the middle two thirds span 0..1. A z at
        // one sixth of the map gives 0, at one half gives 0.5, and at five sixths gives 1.
        float center = cameraTarget.transform.position.z / mapSize;
        center = Mathf.Clamp01(1.5f * center - 0.25f);

        var cis = mapInfo.CIs<ShaderInfo>();
        var count = cis.Count();
        if (count == 0) {
            return;
        }
        float random = 0f;
        float ambientOcclusionIntensity = 0f;
        float ambientOcclusionRadius = 0f;
        float bloomIntensity = 0f;
        float bloomThreshold = 0f;
        float colorTemperature = 0f;
        for (var i = 0; i < count; i++) {
            // Entry i sits at the centre of its 1/count slot. With two entries and center 0, the
            // distances are 0.25 and 0.75.
            var distance = Mathf.Abs((i + 0.5f) / count - center);
            var rand = Val(distance);
            var si = cis.ElementAt(i).NN("si");

            random += rand;
            ambientOcclusionIntensity += rand * si.AmbientOcclusionIntensity;
            ambientOcclusionRadius += rand * si.AmbientOcclusionRadius;
            bloomIntensity += rand * si.BloomIntensity;
            bloomThreshold += rand * si.BloomThreshold;
            colorTemperature += rand * si.ColorTemperature;
        }

        // Values are a weighted average. With no ShaderInfo entries the method has already
        // returned, so random is positive here.
        if (ao != null && ao.intensity != null) ao.intensity.value = ambientOcclusionIntensity / random;
        if (ao != null && ao.radius != null) ao.radius.value = ambientOcclusionRadius / random;
        if (bloom != null && bloom.intensity != null) bloom.intensity.value = bloomIntensity / random;
        if (bloom != null && bloom.threshold != null) bloom.threshold.value = bloomThreshold / random;
        if (colorGrading != null && colorGrading.temperature != null) colorGrading.temperature.value = colorTemperature / random;
    }

    /// <summary>
    /// Weight falls with the square root of the distance. Distance never exceeds 1, so weights stay
    /// at least 0.01. Distances 0.25 and 0.75 give weights 0.51 and about 0.144.
    /// </summary>
    float Val(float distance) {
        return 1.01f - Mathf.Sqrt(distance);

    }

}
