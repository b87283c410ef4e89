using UnityEngine;
using JetBrains.Annotations;

public class NumRange
{
    public float min;
    public float max;

    public NumRange(float a)
    {
        min = max = a;
    }

    public NumRange(float a, float b)
    {
        min = a;
        max = b;
    }

    public int RealizeInt()
    {
        // Random.Range with ints excludes max, so "2:5" yields 2, 3 or 4, and a single value
        // yields that value.
        return Random.Range(Mathf.RoundToInt(min), Mathf.RoundToInt(max));
    }
}

public static class ExtNumRange
{
    /// <summary>    Numeric range using ':' separator. </summary>
    /// <param name="r">    The string to operate on. </param>
    /// <returns>    r as a NumRange. </returns>
    public static NumRange ToNumRange([NotNull] this string r)
    {
        if (r == null) throw new System.ArgumentNullException(nameof(r));
        // A value without ':' gives a range with equal bounds; any text after a second ':' is
        // ignored.
        if (!r.Contains(":")) return new NumRange(r.ToFloat());
        return new NumRange(r.Split(':')[0].NN().ToFloat(), r.Split(':')[1].NN().ToFloat());
    }
}
