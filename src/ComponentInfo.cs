using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;

/// <summary>
/// Base for the per-type info blocks; name is the object type name used for lookups and messages.
/// </summary>
[Serializable]
public class ComponentInfo {
    [NotNull] public string name;

    public override string ToString() {
        return $"{GetType()} ({name})";
    }

    /// <summary>
    /// Which thing is instantiated for this type.
    /// Default is null, which means nothing is instantiated.
    /// </summary>
    [CanBeNull]
    public virtual Type InstantiationType => null;

    /// <summary>
    /// Which classtype is used for this component type.
    /// </summary>
    [CanBeNull]
    public virtual Type SystemType => null;

    /// <summary>
    /// Fields defined by object (internal only).
    /// </summary>
    [NotNull] [Documentation("Fields defined by object (internal only).", DocumentationAttribute.EInfoType.Unspecified)]
    public readonly List<FieldInfo> DefinedFields = new List<FieldInfo>();
}
