/*
 * Provides colour adjustments, parsing of comma-separated text into vectors and position-rotation
 * pairs, Gaussian and ±50% random values, and mapping text to factions. The parsers chain
 * CommaSplit and ToFloat, so numbers are read with invariant culture and empty fields are dropped
 * before indexing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;

public static class ExtensionMethods
{
    /// <summary>
    /// Returns the same color with lower alpha, as grey doesn't look good
    /// </summary>
    /// <returns>The colour.</returns>
    /// <param name="c">C.</param>
    /// <param name="factor">Factor.</param>
    public static Color Transparenter(this Color c, float factor = 0.5f) { return new Color(c.r, c.g, c.b, c.a * factor); }
    /// <summary>
    /// Scales RGB by factor and keeps alpha; 0.5 halves the brightness.
    /// </summary>
    public static Color Darker(this Color c, float factor = 0.5f) { return new Color(c.r * factor, c.g * factor, c.b * factor, c.a); }

    /// <summary>
    /// Clamped grey. Keeps alpha.
    /// </summary>
    /// <returns>The scale.</returns>
    /// <param name="c">C.</param>
    /// <param name="factor">Factor.</param>
    /// <param name="add">Add.</param>
    public static Color ToGrayScale(this Color c, float factor, float add)
    {
        // Luminance is scaled, offset, then clamped: grayscale 0.6 with factor 2 and add 0 gives
        // 1.2, which is clamped to 1.
        var grey = Mathf.Clamp01(c.grayscale * factor + add);

        return new Color(grey, grey, grey, c.a);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull, ItemNotNull]
    public static string[] CommaSplit([NotNull] this string r)
    {
        if (r == null) throw new ArgumentNullException(nameof(r));

        // Empty fields are removed, so "1,,2" yields two entries and later indexes shift.
        return r.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2 ToVector2([NotNull] this string r)
    {
        var xyz = r.CommaSplit();

        // Fields past the second are ignored. Fewer than two fields throw
        // IndexOutOfRangeException.
        return new Vector2(xyz[0].NN().ToFloat(), xyz[1].NN().ToFloat());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3 ToVector3([NotNull] this string r)
    {
        var xyz = r.CommaSplit();

        return new Vector3(xyz[0].NN().ToFloat(), xyz[1].NN().ToFloat(), xyz[2].NN().ToFloat());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3[] ToVector3Array([NotNull] this string r)
    {
        // Entries are separated by ';', and each needs at least three numbers: "1,2,3;4,5,6" gives
        // two vectors.
        return r.Split(';').Select(l => ToVector3(l)).ToArray();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static PositionAndRotation ToPositionAndRotation([NotNull] this string r)
    {
        var xyz = r.CommaSplit();

        // Exactly six numbers: three position components followed by three rotation components.
        if (xyz.Length != 6) throw new Exception($"Invalid number of field in position and rotation ({xyz.Length} != 6).");

        PositionAndRotation pr;
        pr.position = new Vector3(xyz[0].NN().ToFloat(), xyz[1].NN().ToFloat(), xyz[2].NN().ToFloat());
        pr.rotation = new Vector3(xyz[3].NN().ToFloat(), xyz[4].NN().ToFloat(), xyz[5].NN().ToFloat());
        return pr;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static PositionAndRotation[] ToPositionAndRotationArray([NotNull] this string r) { return r.Split(';').Select(l => ToPositionAndRotation(l)).ToArray(); }

    /// <summary>
    /// Rounds the sample to the nearest integer: with mean 10 and sd 2, a standard sample of 1.3
    /// gives 12.6 and so 13.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int NextGaussianInt([NotNull] this UnityEngine.Random r, double mean = 0, double sd = 1) { return Mathf.RoundToInt((float) r.NextGaussian(mean, sd)); }

    /// <summary>
    /// Based on Box-Muller transform.
    /// </summary>
    public static double NextGaussian([NotNull] this UnityEngine.Random r, double mean = 0, double sd = 1)
    {
        double u, v;
        double e;
        // Draws a point uniformly in the square from -1 to 1 and retries until it lies strictly
        // inside the unit circle.
        do
        {
            u = 2 * UnityEngine.Random.value - 1;
            v = 2 * UnityEngine.Random.value - 1;
            e = u * u + v * v;
        } while (e >= 1);

        // u times this factor is a standard normal sample, which is then scaled by sd and shifted
        // by mean.
        var z = Math.Sqrt(-2 * Math.Log(e) / e);
        return u * z * sd + mean;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int ToInt([NotNull] this string obj) { return int.Parse(obj, CultureInfo.InvariantCulture); }

    /// <summary>
    /// Trims whitespace and parses with invariant culture, so "1.5" reads as one and a half under
    /// any system locale.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float ToFloat([NotNull] this string obj) { return float.Parse(obj.Trim(), CultureInfo.InvariantCulture); }

    /// <summary>
    /// An empty string throws from Substring.
    /// </summary>
    public static string Capitalize([NotNull] this string s) { return s.Substring(0, 1).ToUpper() + s.Substring(1); }

    /// <summary>
    /// Multiplies by a random factor from 0.5 to 1.5, so 10 becomes a value between 5 and 15.
    /// </summary>
    public static float PlusMinus50Percent(this float f) { return f * (0.5f + UnityEngine.Random.value); }

    public static Faction ToFaction([NotNull] this string text)
    {
        // Matching ignores case. Unknown text logs an exception and falls back to Neutral instead
        // of throwing.
        switch (text.ToLower())
        {
            case "player": return Faction.Player;
            case "neutral": return Faction.Neutral;
            case "enemy": return Faction.Enemy;
        }

        Debug.LogException(new Exception("Invalid faction " + text));

        return Faction.Neutral;
    }
}
