using JetBrains.Annotations;
using Zenject;

/// <summary>
/// Container helpers the game calls as if they were Zenject's own.
/// </summary>
public static class ExtDiContainer
{
    /// <summary>
    /// Instantiate with extra constructor/inject arguments, matched to parameters by type, e.g.
    /// InstantiateParams&lt;MapInfo&gt;(basefilename, name).
    /// </summary>
    [NotNull]
    public static T InstantiateParams<T>([NotNull] this DiContainer container, [NotNull] params object[] args) =>
        container.NN("container").Instantiate<T>(args).NN(typeof(T).Name);
}
