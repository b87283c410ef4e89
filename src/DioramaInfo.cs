/*
 * Named collection of info components that describes one diorama asset.
 */
using System;

[Serializable]
public class DioramaInfo : InfoCollection
{
    public DioramaInfo([JetBrains.Annotations.NotNull] string basefilename, [JetBrains.Annotations.NotNull] string name) : base(basefilename, name) { }
}
