/*
 * Computes values lazily with the supplied generator and caches them per key. Each key's generator
 * runs at most once until Clear empties the cache.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

public class LookupGenerator<K, V>
{
    [NotNull] private readonly Func<K, V> generator;
    [NotNull] private readonly Dictionary<K, V> dict = new Dictionary<K, V>();

    // ReSharper disable once NotNullMemberIsNotInitialized
    public LookupGenerator([NotNull] Func<K, V> generator)
    {
        this.generator = generator;
    }

    [NotNull]
    public V Get([NotNull] K key)
    {
        // Null keys are rejected before they reach the dictionary.
        if (key == null) throw new ArgumentNullException(nameof(key));
        if (!dict.ContainsKey(key))
        {
            dict.Add(key, generator(key));
        }

        var result = dict[key];
        // A null result is already cached at this point. Later Get calls for that key throw again
        // without rerunning the generator, until Clear.
        if (result == null) throw new Exception($"Generator returned null for key {key}.");

        return result;
    }

    public void Clear()
    {
        dict.Clear();
    }
}
