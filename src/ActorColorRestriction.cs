/*
 * Keeps the set of claim colors, numbered 0 to 4, that one actor may use. A tile is accessible
 * only if it belongs to the actor's faction and its claim color is in the set. Activate,
 * Deactivate, Toggle and AddAll fire SettlerColorAssignmentChanged; DeactivateAll clears the set
 * without firing. The constructor is private and takes the SignalBus, so instances come from the
 * container, and each starts with color 0.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable, Bind]
public class ActorColorRestriction
{
    /// <summary>
    /// AddAll checks Contains and Activate uses SafeAdd, so these paths add no duplicate colors.
    /// </summary>
    [SerializeField, NotNull] public List<int> colors = new List<int>();
    [NotNull] private readonly SignalBus signalBus;

    private ActorColorRestriction([NotNull] SignalBus signalBus)
    {
        this.signalBus = signalBus;
        colors.Add(0);
    }

    public bool ColorIsActive(int v)
    {
        return colors.Contains(v);
    }

    public bool CanAccess([NotNull] ActorCC actor, [NotNull] MonoBehaviour mb)
    {
        if (actor == null)
        {
            throw new ArgumentNullException("actor");
        }

        if (mb == null)
        {
            throw new ArgumentNullException("mb");
        }

        // The MonoBehaviour and GameObject overloads resolve the tile through TileManager and
        // defer to the tile overload, which returns false for a null tile.
        return CanAccess(actor, TileManager.Get(mb));
    }

    public bool CanAccess([NotNull] ActorCC actor, [NotNull] GameObject go)
    {
        if (actor == null)
        {
            throw new ArgumentNullException("actor");
        }

        if (go == null)
        {
            throw new ArgumentNullException("go");
        }

        return CanAccess(actor, TileManager.Get(go));
    }

    public bool CanAccess([NotNull] ActorCC actor, [CanBeNull] Tile t)
    {
        return t != null && actor.faction == t.faction && colors.Contains(t.claim.color);
    }

    public void Activate(int c)
    {
        // Valid colors are 0 to 4; for example, 5 or -1 throws before the set changes.
        if (c < 0 || c > 4)
        {
            throw new ArgumentException("Invalid color " + c);
        }

        colors.SafeAdd(c);
        signalBus.Fire<Signal.SettlerColorAssignmentChanged>();
    }

    public void Deactivate(int c)
    {
        if (c < 0 || c > 4)
        {
            throw new ArgumentException("Invalid color " + c);
        }

        colors.Remove(c);

        signalBus.Fire<Signal.SettlerColorAssignmentChanged>();
    }

    public void DeactivateAll()
    {
        colors.Clear();
    }

    public void Toggle(int c)
    {
        if (c < 0 || c > 4)
        {
            throw new ArgumentException("Invalid color " + c);
        }

        colors.Toggle(c);
        signalBus.Fire<Signal.SettlerColorAssignmentChanged>();
    }

    public void AddAll()
    {
        for (int i = 0; i < 5; ++i)
        {
            if (!colors.Contains(i))
            {
                colors.Add(i);
            }
        }

        signalBus.Fire<Signal.SettlerColorAssignmentChanged>();
    }
}
