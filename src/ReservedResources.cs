/*
 * Tracks which owner has reserved which object, in one static dictionary shared by the whole game.
 * Owners reserve objects with _Add or _AddSafe and release them with _Free or FreeReservationsBy.
 * Other code queries Available, ReservedBy, ReservedByGameObject and ColorFor. The first owner of
 * an object keeps it until it is freed, and ReservedResourcesPurger empties the dictionary on
 * every ClearWorldRequest signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, (short)63)]
public class ReservedResourcesPurger : IInitializable, IDisposable
{
    [Inject, JetBrains.Annotations.NotNull]
    private SignalBus signalBus;
    
    public void Initialize()
    {
        // Clearing on world clear keeps reservations from one world from blocking objects in the
        // next.
        signalBus.Subscribe<Signal.ClearWorldRequest>(ReservedResources.Clear);
    }

    #region IDisposable Support

    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(ReservedResources.Clear);
    }

    #endregion
}

public static class ReservedResources
{
    /// <summary>
    /// One shared instance of an empty class; since the class has no members, the instance can only
    /// serve through its reference identity.
    /// </summary>
    [JetBrains.Annotations.NotNull]
    public static OnlyForConveyorsAndInsertersClass OnlyForConveyorsAndInserters = new OnlyForConveyorsAndInsertersClass();

    public class OnlyForConveyorsAndInsertersClass
    {
    }

    [JetBrains.Annotations.NotNull]

    public static readonly Dictionary<object, object> reserved = new Dictionary<object, object>();

    /// <summary>
    /// Semi-transparent green marks reserved objects, and fully transparent marks free ones.
    /// </summary>
    private static readonly Color cReserved = new Color(0, 1, 0, 3f / 4f);

    private static readonly Color cIdle = new Color(0, 0, 0, 0);

    public static Color ColorFor([JetBrains.Annotations.NotNull] object t)
    {
        if (t == null)
        {
            throw new System.ArgumentNullException(nameof(t));
        }

        if (!reserved.ContainsKey(t))
        {
            return cIdle;
        }

        return cReserved;
    }

    // ReSharper disable once InconsistentNaming
    public static void _Add([JetBrains.Annotations.NotNull] object owner, [JetBrains.Annotations.NotNull] params object[] gos)
    {
        __Add(false, owner, gos);
    }

    // ReSharper disable once InconsistentNaming
    public static void _AddSafe([JetBrains.Annotations.NotNull] object owner, [JetBrains.Annotations.NotNull] params object[] gos)
    {
        __Add(true, owner, gos);
    }

    /// <summary>
    /// safe only silences the conflict message; in both modes a second owner never replaces the
    /// first.
    /// </summary>
    public static void __Add(bool safe, [JetBrains.Annotations.NotNull] object owner, [JetBrains.Annotations.NotNull] params object[] gos)
    {
        if (owner == null)
        {
            throw new System.ArgumentNullException(nameof(owner));
        }

        if (gos == null)
        {
            throw new System.ArgumentNullException(nameof(gos));
        }

        foreach (var go in gos)
        {
            // Null entries are logged and skipped, so the rest of the array is still reserved.
            if (go == null)
            {
                Debug.LogException(new Exception("go"));
                continue;
            }

            if (!reserved.ContainsKey(go))
            {
                reserved.Add(go, owner);
            }
            else
            {
                var resgo = reserved[go];

                if (resgo == null)
                {
                    throw new ArgumentNullException(nameof(resgo));
                }

                // Owners are compared by reference because both are typed as object; the same
                // owner reserving again is silent.
                if (!safe && resgo != owner)
                {
                    // Conflicts between two actions are not reported.
                    if (!(reserved[go] is Actions.AbstractAction && owner is Actions.AbstractAction))
                    {
                        Debug.LogException(new Exception(string.Format("Object {0} already reserved by {1}@{2} but {3}@{4} tries to grab it.", go, reserved[go], resgo.GetHashCode().ToString(), owner, owner.GetHashCode().ToString())));
                    }
                }
            }
        }
    }

    [Pure]
    public static bool Available([JetBrains.Annotations.NotNull] object go)
    {
        return !reserved.ContainsKey(go);
    }

    [CanBeNull]
    public static object ReservedBy([JetBrains.Annotations.NotNull] object go)
    {
        if (go == null)
        {
            throw new System.ArgumentNullException(nameof(go));
        }

        if (!reserved.ContainsKey(go))
        {
            return null;
        }

        return reserved[go];
    }

    // ReSharper disable once InconsistentNaming
    public static void _Free([JetBrains.Annotations.NotNull] params object[] gos)
    {
        if (gos == null)
        {
            throw new System.ArgumentNullException(nameof(gos));
        }

        // Objects that are not reserved are ignored.
        foreach (var kvp in gos.NotNull())
        {
            if (reserved.ContainsKey(kvp))
            {
                reserved.Remove(kvp);
            }
        }
    }

    [CanBeNull]
    public static GameObject ReservedByGameObject([JetBrains.Annotations.NotNull] object go)
    {
        if (go == null)
        {
            throw new System.ArgumentNullException(nameof(go));
        }

        if (reserved.ContainsKey(go))
        {
            var owner = reserved[go];
            // Unity's overloaded equality makes destroyed objects compare equal to null, so a
            // destroyed owner yields null.
            if (owner is GameObject gameObject && gameObject != null)
            {
                return gameObject;
            }

            if (owner is MonoBehaviour behaviour && behaviour != null)
            {
                return behaviour.gameObject;
            }
        }

        return null;
    }

    public static void Clear()
    {
        reserved.Clear();
    }

    public static void FreeReservationsBy([JetBrains.Annotations.CanBeNull] GameObject gameObject)
    {
        if (gameObject != null)
        {
            // Only entries whose owner is the GameObject itself are freed, not those owned by its
            // components. The ToList copy is needed because removing from a dictionary while
            // enumerating it throws.
            foreach (var keyvalue in reserved.Where(e => e.Value is GameObject o && o == gameObject).ToList())
            {
                // Each leftover reservation is logged as a warning before it is removed.
                Debug.LogWarning($"{keyvalue.Key} is still reserved by {keyvalue.Value}.");
                if (keyvalue.Key != null)
                {
                    reserved.Remove(keyvalue.Key);
                }
            }
        }
    }
}
