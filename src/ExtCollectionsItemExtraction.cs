/*
 * Picks a random list element with UnityEngine.Random, either returning default for an empty list
 * or throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;

public static class ExtCollectionsItemExtraction
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull]
    public static T RandomOrDefault<T>([NotNull] this IEnumerable<T> things) { return things.ToList().RandomOrDefault(); }

    [CanBeNull]
    public static T RandomOrDefault<T>([NotNull] this IList<T> things)
    {
        if (things == null) throw new ArgumentNullException(nameof(things));

        // UnityEngine.Random.value can reach 1, so the index is clamped: with 4 items a value of 1
        // gives 4, which is corrected to 3.
        var i = Mathf.FloorToInt(UnityEngine.Random.value * things.Count);
        if (i < 0) i = 0;
        if (i >= things.Count) i = things.Count - 1;

        // For an empty list the clamp leaves -1, but Any() returns default before any indexing
        // happens.
        return things.Any() ? things[i] : default(T);
    }

    [NotNull]
    public static T Random<T>([NotNull] this IList<T> things)
    {
        if (things == null) throw new ArgumentNullException(nameof(things));
        // An empty list throws here, unlike RandomOrDefault.
        if (!things.Any()) throw new ArgumentNullException("things2");

        var i = Mathf.FloorToInt(UnityEngine.Random.value * things.Count);
        if (i < 0) i = 0;
        if (i >= things.Count) i = things.Count - 1;

        var random = things[i];
        // A null element throws; for value types a zero element is returned like any other.
        if (random == null) throw new ArgumentNullException(nameof(random));
        return random;
    }
}
