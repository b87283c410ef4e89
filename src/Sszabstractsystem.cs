/*
 * Gives each system a typed list of entities. Register checks the component info type and wraps it
 * with the GameObject and its Transform, UnRegister removes the matching entry, and each calls a
 * virtual hook that subclasses may override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public abstract class MetaAbstractSystem : MonoBehaviour
{
    public abstract void Register(ComponentInfo ci, GameObject gameObject);

    public abstract void UnRegister(GameObject gameObject);
}

public abstract class AbstractSystem<T> : MetaAbstractSystem
    where T : ComponentInfo
{
    [NotNull] protected List<Entity<T>> entities = new List<Entity<T>>();

    public virtual void OnAddEntity([NotNull] Entity<T> newEntity)
    {
    }

    public virtual void OnRemoveEntity([NotNull] Entity<T> removedEntity)
    {
    }

    /// <summary>
    /// No duplicate check is made, so registering one GameObject twice adds two entries.
    /// </summary>
    public override void Register([NotNull] ComponentInfo ci, [NotNull] GameObject addGameObject)
    {
        if (ci == null) throw new ArgumentNullException(nameof(ci));

        if (!(ci is T)) throw new ArgumentNullException("Invalid type: ci");

        if (addGameObject == null) throw new ArgumentNullException(nameof(addGameObject));

        Transform addTransform = addGameObject.transform;
        if (addTransform == null) throw new NullReferenceException("addTransform");

        var entity = new Entity<T>((T)ci, addTransform, addGameObject);
        entities.Add(entity);
        OnAddEntity(entity);
    }

    public override void UnRegister([NotNull] GameObject addGameObject)
    {
        if (addGameObject == null) throw new ArgumentNullException(nameof(addGameObject));

        var val = entities.FindIndex(e => e.gameObject == addGameObject);

        if (val == -1) throw new ArgumentException("Element was not added: " + addGameObject.name);
        // The hook runs before removal, so the entity is still in the list while it executes; only
        // the first entry with that GameObject is removed.
        OnRemoveEntity(entities.ElementAt(val));
        entities.RemoveAt(val);
    }
}
