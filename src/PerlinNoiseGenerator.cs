/*
 * Produces a 0..1 terrain value for each normalised point by averaging several Perlin octaves and
 * shaping the result with curves. EvaluateCategory maps that value to a category through the
 * injected quantizer, or by rounding when none is present. UpdateCutoffs samples the value
 * distribution on a size by size grid so the quantizer can place its thresholds to hit target
 * shares.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class PerlinNoiseGenerator : MonoBehaviour
{
    public bool cutoff;
    public int size = 1024;
    /// <summary>
    /// Added to x only, shifting the noise field along x.
    /// </summary>
    public float seed = 4534;

    public bool drawgizmo = true;

    [NotNull] public AnimationCurve equalizer = AnimationCurve.Linear(0, 1, 1, 1);

    [NotNull] public AnimationCurve tonecurvepre = AnimationCurve.Linear(0, 0, 1, 1);

    [NotNull] public AnimationCurve gradientx = AnimationCurve.Linear(0, 1, 1, 1);
    [NotNull] public AnimationCurve gradienty = AnimationCurve.Linear(0, 1, 1, 1);
    [NotNull] public AnimationCurve gradientradial = AnimationCurve.Linear(0, 1, 1, 1);
    [NotNull] public AnimationCurve tonecurvepost = AnimationCurve.Linear(0, 0, 1, 1);

    [Inject] [NotNull] private PerlinNoiseQuantizer quantizer = null!;

    /// <summary>
    /// Octave frequencies, filled on first evaluation and kept afterwards even if size changes.
    /// </summary>
    [NotNull] private List<int> layers = new();

    public Color c0 = Color.black;
    public Color c1 = Color.black;
    public Color c2 = Color.HSVToRGB(0, 0, 0.25f);
    public Color c3 = Color.HSVToRGB(0, 0, 0.5f);
    public Color c4 = Color.HSVToRGB(0, 0, 0.75f);
    public Color c5 = Color.white;


    [NotNull]
    private List<int> GenLayers()
    {
        var lst = new List<int>();

        // The log base 2 of size is truncated to an integer; octave frequencies then run from 2 up
        // to 2 to the power of maxlayer minus one.
        var maxlayer = (int)(Mathf.Log(size) / Mathf.Log(2));

        for (var i = 1; i < maxlayer; i++) lst.Add((int)Mathf.Pow(2, i));

        return lst;
    }

    private float EvaluateFloat(float px, float py)
    {
        float val = EvaluateBase(px, py);

        val =  tonecurvepre.Evaluate(Mathf.Clamp01(val));

        // The gradients multiply the value, and negative curve results are clamped to 0, so a
        // gradient can only scale the value down or keep it.
        val *= Mathf.Max(0, gradientx.Evaluate(Mathf.Clamp01(px)));
        val *= Mathf.Max(0, gradienty.Evaluate(Mathf.Clamp01(py)));

        float dist = Mathf.Sqrt(Mathf.Pow(px - 0.5f, 2) + Mathf.Pow(py - 0.5f, 2)); // range 0 to 0.707
        // The radial curve is only ever sampled up to that distance.
        val *= Mathf.Max(0, gradientradial.Evaluate(Mathf.Clamp01(dist)));

        return Mathf.Clamp01(tonecurvepost.Evaluate(Mathf.Clamp01(val)));
    }

    private float EvaluateBase(float px, float py)
    {
        if (layers.Count == 0) layers = GenLayers();

        var sum = 0f;
        var norm = 0f;

        for (var i = 0; i < layers.Count; i++)
        {
            int size = layers[i];
            // The equalizer is sampled at the octave's position, from 0 for the lowest to 1 for
            // the highest, to give each octave its weight.
            float pw = Mathf.Max(0, equalizer.Evaluate(Mathf.Clamp01((float)i / (layers.Count - 1))));
            sum += Mathf.PerlinNoise(px * size + seed, py * size) * pw;
            norm += pw;
        }

        // Weighted average; when all weights are near zero, it returns 0 instead of dividing.
        return Mathf.Abs(norm) > 0.001f ? sum / norm : 0;
    }

    public int EvaluateCategory(float px, float py)
    {
        float val = EvaluateFloat(px, py);

        if (quantizer != null)
            return quantizer.Quantize(val);
        
        // Without a quantizer, the value is rounded into 0..6, which is seven categories rather
        // than the quantizer's six.
        return Mathf.RoundToInt(val * 6);
    }

    public void UpdateCutoffs([CanBeNull] float[] targets = null)
    {
        if (quantizer == null) return;
        if (targets != null) quantizer.target = targets;

        quantizer.UpdateCutoffsBasedOnDensity(SampleDensities());
    }

    [NotNull]
    private float[] SampleDensities()
    {
        // 10001 bins cover values 0.0000 to 1.0000 in steps of 0.0001. Each of the size squared
        // samples adds 1/size², so the bins sum to about 1.
        var density = new float[10001];

        for (var i = 0; i < size; i++)
        for (var j = 0; j < size; j++)
        {
            float val = EvaluateFloat((float)i / size, (float)j / size);
            density[Mathf.RoundToInt(val * 10000)] += 1f / size / size;
        }

        return density;
    }
}
