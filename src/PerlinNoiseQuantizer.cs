/*
 * Splits a 0..1 value into six categories using five ascending cutoffs, which can be refitted so
 * each category covers a target share of a sampled density.
 */
#nullable enable
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Transient)]
public class PerlinNoiseQuantizer
{
    /// <summary>
    /// These defaults apply until UpdateCutoffsBasedOnDensity runs.
    /// </summary>
    private float cutoff0 = 0.1f;
    private float cutoff1 = 0.2f;
    private float cutoff2 = 0.3f;
    private float cutoff3 = 0.4f;
    private float cutoff4 = 0.5f;

    /// <summary>
    /// Only the first five shares are used when fitting; category 5 takes whatever mass is left.
    /// </summary>
    [NotNull] public float[] target = { 1f / 6f, 1f / 6f, 1f / 6f, 1f / 6f, 1f / 6f, 1f / 6f};

    public int Quantize(float r)
    {
        if (r < cutoff0) return 0;
        if (r < cutoff1) return 1;
        if (r < cutoff2) return 2;
        if (r < cutoff3) return 3;
        if (r < cutoff4) return 4;

        return 5;
    }

    public void UpdateCutoffsBasedOnDensity([NotNull] float[] density)
    {
        const float stepsize = 0.0001f;

        var curr = new float[5];
        cutoff0 = cutoff1 = cutoff2 = cutoff3 = cutoff4 = 0f;

        // Bins are consumed in order, and each goes to the first category still below its target,
        // widening it by one bin. For example, a uniform density over 10001 bins with targets of
        // 1/6 gives each category about 1667 bins, a width near 0.1667.
        foreach (float r in density)
            if (curr[0] < target[0])
            {
                curr[0] += r;
                cutoff0 += stepsize;
            }
            else if (curr[1] < target[1])
            {
                curr[1] += r;
                cutoff1 += stepsize;
            }
            else if (curr[2] < target[2])
            {
                curr[2] += r;
                cutoff2 += stepsize;
            }
            else if (curr[3] < target[3])
            {
                curr[3] += r;
                cutoff3 += stepsize;
            }
            else if (curr[4] < target[4])
            {
                curr[4] += r;
                cutoff4 += stepsize;
            }

        // Prefix sums turn widths into absolute cutoffs, which in that example come to about
        // 0.167, 0.333, 0.5, 0.667 and 0.833.
        cutoff1 += cutoff0;
        cutoff2 += cutoff1;
        cutoff3 += cutoff2;
        cutoff4 += cutoff3;
    }
}
