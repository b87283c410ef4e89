/*
 * Serializable component info holding a zone's name and the name of its fence prefab. The
 * constructor throws on a null for either, before assigning anything.
 */
using System;
using JetBrains.Annotations;

[Serializable]
[Documentation("Zone info (only used internally).", DocumentationAttribute.EInfoType.General)]
public class ZoneInfo : ComponentInfo
{
    [NotNull]
    [Documentation("Zone fence prefab (only used internally).", DocumentationAttribute.EInfoType.Unspecified)]
    public string fencePrefab;

    public ZoneInfo([NotNull] string _name, [NotNull] string _fencePrefab)
    {
        if (_name == null)
        {
            throw new ArgumentNullException(nameof(_name));
        }

        if (_fencePrefab == null)
        {
            throw new ArgumentNullException(nameof(_fencePrefab));
        }

        fencePrefab = _fencePrefab;
        name = _name;
    }
}
