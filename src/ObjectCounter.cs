/*
 * Hands out running numbers per name prefix, skipping any "prefix N" name already taken in
 * MetaRepository.GoDict.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public partial class ObjectCounter : IInitializable, IDisposable {
    [NotNull] readonly Dictionary<string, int> countByType = new Dictionary<string, int>();

    [Inject, NotNull] SignalBus signalBus = default;

    /// <summary>
    /// The counter only grows here, so numbers are not handed out twice. Example: counter for
    /// "Tree" at 0, with "Tree 1" and "Tree 2" taken, returns 3.
    /// </summary>
    public int FindNextNumber([NotNull] string prefix) {
      if(!countByType.ContainsKey(prefix)) countByType.Add(prefix, 0);
      countByType.AddReplace(prefix, countByType[prefix] + 1);
      while(MetaRepository.GoDict.ContainsKey(prefix + " " + countByType[prefix]))
        countByType.AddReplace(prefix, countByType[prefix] + 1);
      return countByType[prefix];
    }
}
