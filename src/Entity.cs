/*
 * Bundles a component info with the GameObject and Transform it belongs to, so a system keeps all
 * three together for each registered object.
 */
using JetBrains.Annotations;
using UnityEngine;

public struct Entity<T>
    where T : ComponentInfo
{
    [NotNull] public readonly T type;
    [NotNull] public readonly Transform transform;
    [NotNull] public readonly GameObject gameObject;

    public Entity([NotNull] T type, [NotNull] Transform transform, [NotNull] GameObject gameObject)
    {
        this.type = type;
        this.transform = transform;
        this.gameObject = gameObject;
    }
}
