/*
 * Injectable list of every DioramaInfo the asset loader finds, filled once at construction and
 * logged by count. GetRandomDiorama picks at random among the entries that carry a
 * DioramaContentInfo.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New)]
public class DioramaRepo : System.Collections.Generic.List<DioramaInfo>
{
    [Inject]
    private DioramaRepo([NotNull] AssetLoader assetLoader)
    {
        assetLoader.LoadAll<DioramaInfo>(Add);
        Debug.Log($"{Count} dioramas loaded.");
    }

    [CanBeNull]
    public DioramaContentInfo GetRandomDiorama()
    {
        return this.Where(e => e != null).Select(di => di.CI<DioramaContentInfo>()).NotNull().RandomOrDefault();
    }
}
