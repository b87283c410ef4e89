/*
 * Extension helpers for sequences, lists and dictionaries: random reordering, lazy generation,
 * component lookup on GameObjects, null filtering, normalisation, string joining, and lookups that
 * return a default instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public static class ExtCollections
{
    /// <summary>
    /// Returns the list in random order
    /// </summary>
    [NotNull]
    public static IList<T> Shuffle<T>([NotNull] this IList<T> things)
    {
        if (things == null) throw new ArgumentNullException(nameof(things));

        // Each element gets a random sort key, so the result is a new list and the input keeps its
        // order.
        return things.OrderBy(r => UnityEngine.Random.value).ToList();
    }

    [NotNull, ItemCanBeNull]
    public static IEnumerable<T> Times<T>(this int times, [NotNull] Func<int, T> func)
    {
        // Lazy: func runs only as the result is enumerated, once for each index from 0 to times-1.
        // A zero or negative count yields nothing.
        for (var i = 0; i < times; i++) yield return func(i);
    }

    [NotNull, Pure]
    public static IEnumerable<T> SelectComponents<T>([NotNull] this IEnumerable<GameObject> list) where T : Component
    {
        // Null GameObjects are skipped, and objects without a T component drop out through
        // NotNull.
        return list.Where(e => e != null).Select(t => t.GetComponent<T>()).NotNull();
    }

    [NotNull, Pure]
    [ContractAnnotation("=> notnull")]
    [ItemNotNull]
    public static IEnumerable<T> NotNull<T>([NotNull, ItemCanBeNull] this IEnumerable<T> list) where T : class
    {
        if (list == null) throw new ArgumentNullException(nameof(list));

        return list.Where(ExtGameObject.IsNotNull);
    }

    /// <summary>
    /// Returns true when no element matches
    /// Only makes sense with blocking enumerator like .ToList()
    /// </summary>
    [Pure]
    public static bool None<T>([NotNull] this IEnumerable<T> list, [NotNull] Func<T, bool> condition)
    {
        return !list.Any(condition);
    }

    [NotNull, Pure]
    public static IEnumerable<float> Normalize([NotNull] this IEnumerable<float> list)
    {
        // The input is materialised once, so the sum and the division see the same elements; [1,
        // 3] has sum 4 and yields [0.25, 0.75]. A zero sum gives NaN or infinities, because float
        // division doesn't throw.
        var le = list.ToList();

        var sum = le.Sum();
        return le.Select(e => e / sum);
    }

    [NotNull]
    public static string CatString([NotNull] this IEnumerable<object> list, [NotNull] string sep = "\n") { return list.Select(e => e?.ToString()).Cat(sep); }

    [NotNull]
    public static string Cat([NotNull] this IEnumerable<string> list, [NotNull] string sep = "\n")
    {
        if (list == null) throw new ArgumentNullException(nameof(list));
        if (sep == null) throw new ArgumentNullException(nameof(sep));

        var he = list.ToList();

        if (!he.Any()) return "";

        var s = "";
        var le = he.ToList();
        // The separator goes between elements only: ["a", "b", "c"] with "," gives "a,b,c".
        for (var i = 0; i < le.Count; i++)
        {
            s += le[i];
            if (i != le.Count - 1) s += sep;
        }

        return s;
    }

    /// <summary>
    /// Returns null when 'i' is outside the bounds of the list
    /// </summary>
    [CanBeNull]
    public static T SafeGetByIndex<T>([CanBeNull] this IEnumerable<T> list, int i)
    {
        // Count() and ElementAt can each walk the sequence. A negative or too-large index returns
        // default(T).
        if (list != null && i >= 0 && list.Count() > i) return list.ElementAt(i);

        return default(T);
    }

    [CanBeNull]
    public static U SafeGetByKey<T, U>([NotNull] this IDictionary<T, U> list, [NotNull] T i)
    {
        if (!list.ContainsKey(i)) return default(U);

        return list[i];
    }

    [NotNull]
    public static U GetOrCreate<T, U>([NotNull] this IDictionary<T, U> list, [NotNull] T i, [NotNull] U def)
    {
        // A missing key is stored with def, so later calls return that stored value. A key that
        // already holds null throws.
        if (!list.ContainsKey(i)) list.Add(i, def);

        var e = list[i];
        if (e == null) throw new NullReferenceException(nameof(e));

        return e;
    }

    [CanBeNull, Pure]
    public static T FirstComponent<T>([NotNull] this IEnumerable<GameObject> list) where T : Component
    {
        foreach (var g in list.Where(e => e != null))
        {
            var v = g.GetComponent<T>();
            if (v != null) return v;
        }

        return default(T);
    }

    public static int IndexOf<T>([NotNull] this IEnumerable<T> list, [NotNull] T elementToFind)
    {
        var i = 0;
        foreach (var element in list)
        {
            if (element != null && element.Equals(elementToFind)) return i;
            i++;
        }

        // Unlike List.IndexOf, an absent element throws instead of returning -1. Null elements
        // never match.
        throw new ArgumentException($"Element {elementToFind} not found");
    }
}
