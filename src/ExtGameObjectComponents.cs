using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Not-null checks and component, parent and child helpers for game objects.
/// </summary>
public static class ExtGameObjectComponents
{
    /// <summary>
    /// Returns the value, or throws with the given text if it is null or a destroyed Unity object.
    /// </summary>
    [NotNull]
    [ContractAnnotation("o:null => halt")]
    public static T NN<T>([CanBeNull] this T o, [CanBeNull] string message = null)
    {
        if (o.IsNull()) throw new NullReferenceException(message ?? typeof(T).Name);
        return o;
    }

    public static T NN<T>([CanBeNull] this T? o, [CanBeNull] string message = null) where T : struct =>
        o ?? throw new NullReferenceException(message ?? typeof(T).Name);

    [NotNull]
    public static T GetComponentNotNull<T>([NotNull] this GameObject go) =>
        go.NN("gameObject").GetComponent<T>().NN($"{typeof(T).Name} on {go.name}");

    [NotNull]
    public static T GetComponentNotNull<T>([NotNull] this Component c) => c.NN("component").gameObject.GetComponentNotNull<T>();

    [NotNull]
    public static T GetComponentInChildrenNotNull<T>([NotNull] this GameObject go) =>
        go.NN("gameObject").GetComponentInChildren<T>().NN($"{typeof(T).Name} under {go.name}");

    [NotNull]
    public static T GetComponentInChildrenNotNull<T>([NotNull] this Component c) =>
        c.NN("component").gameObject.GetComponentInChildrenNotNull<T>();

    [NotNull]
    public static T AddComponentNotNull<T>([NotNull] this GameObject go) where T : Component =>
        go.NN("gameObject").AddComponent<T>().NN(typeof(T).Name);

    /// <summary>
    /// The existing component of type T, or a new one; never two.
    /// </summary>
    [NotNull]
    public static T AddSingleComponent<T>([NotNull] this GameObject go) where T : Component
    {
        var existing = go.NN("gameObject").GetComponent<T>();
        return existing.IsNotNull() ? existing : go.AddComponentNotNull<T>();
    }

    public static bool HasComponent<T>([CanBeNull] this GameObject go) => go.IsNotNull() && go.GetComponent<T>().IsNotNull();

    public static bool HasComponent<T>([CanBeNull] this Component c) => c.IsNotNull() && c.gameObject.HasComponent<T>();

    /// <summary>
    /// Destroys the component if there is one; true if one was there.
    /// </summary>
    public static bool SafeRemoveComponent<T>([CanBeNull] this GameObject go) where T : Component
    {
        if (go.IsNull()) return false;
        var component = go.GetComponent<T>();
        if (component.IsNull()) return false;
        Object.Destroy(component);
        return true;
    }

    /// <summary>
    /// Moves the object under parent (to the root for null) and returns it.
    /// </summary>
    [NotNull]
    public static GameObject SetParent([NotNull] this GameObject go, [CanBeNull] GameObject parent = null, bool worldPositionStays = true)
    {
        go.NN("gameObject").transform.SetParent(parent.IsNull() ? null : parent.transform, worldPositionStays);
        return go;
    }

    /// <summary>
    /// Destroys every child. They are detached at once, so children added next are the only ones
    /// (Object.Destroy itself waits for the end of the frame).
    /// </summary>
    public static void ClearChildren([CanBeNull] this GameObject go)
    {
        if (go.IsNull()) return;
        foreach (var child in go.transform.Cast<Transform>().ToList())
        {
            child.SetParent(null, false);
            Object.Destroy(child.gameObject);
        }
    }
}
