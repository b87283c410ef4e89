/*
 * Map modifier data holding a single string of new production targets. Its documentation marks it
 * as deprecated.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Override Target Production. (deprecated)", DocumentationAttribute.EInfoType.MapModifier)]
public class OverrideTargetProductionInfo : ComponentInfo
{
    [NotNull] 
    [Documentation("New targets.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Target = "";
}
