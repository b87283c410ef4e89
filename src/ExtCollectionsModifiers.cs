/*
 * Edits lists and dictionaries in place while tolerating duplicates, existing keys or null:
 * set-like adds, overwriting adds, toggles and front removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public static class ExtCollectionsModifiers
{
    public static void SafeAdd<X>([NotNull] this List<X> dict, [NotNull] X value)
    {
        // Keeps the list free of duplicates when every add goes through here.
        if (!dict.Contains(value)) dict.Add(value);
    }
    
    public static void RemoveAll<X>([NotNull] this IList<X> list, [NotNull] IEnumerable<X> delete)
    {
        // List.Remove drops only the first match, so one copy is removed for each element of
        // delete.
        foreach (var d in delete) list.Remove(d);
    }

    public static void AddReplace<X, Y>([NotNull] this Dictionary<X, Y> dict, X key, [NotNull] Y value) where X : class
    {
        if (key.IsNull()) throw new NullReferenceException(nameof(key));

        // Removing first lets Add replace an existing value instead of throwing on a duplicate
        // key.
        if (dict.ContainsKey(key)) dict.Remove(key);

        dict.Add(key, value);
    }

    public static void Toggle<X>([NotNull] this IList<X> dict, [NotNull] X key)
    {
        if (dict.Contains(key))
            dict.Remove(key);
        else
            dict.Add(key);
    }

    public static void SafeRemove<T>([NotNull] this IList<T> list, [CanBeNull] T i)
    {
        if (i == null) return;

        if (list.Contains(i)) list.Remove(i);
    }

    [CanBeNull]
    public static T Pop<T>([NotNull] this IList<T> list)
    {
        // Takes the front element, queue-style. An empty list returns default instead of throwing.
        if (list.Count == 0) return default(T);

        var e = list.First();
        list.Remove(e);
        return e;
    }
}
