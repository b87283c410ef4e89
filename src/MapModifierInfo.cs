/*
 * Named collection of info components that a scenario can list as a modifier; MapInfoDispatcher
 * merges these into maps.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("A map modifier (abstract).", DocumentationAttribute.EInfoType.MapModifier)]
public class MapModifierInfo : InfoCollection
{
    // ReSharper disable once ConvertToPrimaryConstructor
    public MapModifierInfo([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name) { }
}
