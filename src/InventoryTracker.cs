/*
 * Counts every item type through TagRepo on each EveryFifthSecondManager callback and keeps a
 * rolling history of at most 20 snapshots. The newest snapshot answers GetCurrentAmount and the
 * Drinks and Food totals. A type seen for the first time is added to trackedTypes and fires
 * InventoryTrackerTypeAdded, and each sample ends by firing InventoryTrackerUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class InventoryTracker
{
    [Inject, NotNull] private TagRepo tagRepo;
    [Inject, NotNull] private SignalBus signalBus;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [JetBrains.Annotations.NotNull]
    private readonly List<Dictionary<ObjectType, int>> history = new List<Dictionary<ObjectType, int>>();

    [JetBrains.Annotations.NotNull]
    public readonly List<ObjectType> trackedTypes = new List<ObjectType>();

    private int MaxHistoryLength = 20;

    /// <summary>
    /// Null until the first Track call, so every amount reads 0 before the first sample.
    /// </summary>
    [CanBeNull]
    private Dictionary<ObjectType, int> current => history.LastOrDefault();

    public int Drinks => this.Count(t => t != null && t.IsDrink);

    public int Food => this.Count(t => t != null && t.IsFood);

    private int Count([JetBrains.Annotations.NotNull] Func<ObjectType, bool> filter)
    {
        if (filter == null)
        {
            throw new ArgumentNullException(nameof(filter));
        }

        // Sums the current amounts of the item types that pass the filter; for example, two drink
        // types holding 3 and 4 give Drinks = 7.
        return objectTypeRepo.ItemTypes.Where(filter).Sum(this.GetCurrentAmount);
    }

    public int GetCurrentAmount([JetBrains.Annotations.NotNull] ObjectType t)
    {
        if (t == null)
        {
            throw new ArgumentNullException(nameof(t));
        }
        var c = current;
        if (c == null)
        {
            return 0;
        }

        return c.SafeGetByKey(t);
    }

    [Inject]
    private void Init([JetBrains.Annotations.NotNull] EveryFifthSecondManager everyFifthSecondManager)
    {
        everyFifthSecondManager.Register(Track, null, "InventoryTracker");
    }

    private void Track()
    {
        var c = GetItems();

        history.Add(c);
        // A type is added and announced once; later samples only add types not yet seen.
        foreach (var item in c.Keys)
        {
            if (!trackedTypes.Contains(item))
            {
                trackedTypes.Add(item);
                signalBus.Fire<Signal.InventoryTrackerTypeAdded>();
            }
        }

        // Adding the 21st snapshot drops the oldest one, which keeps the history at 20.
        if (history.Count() > MaxHistoryLength)
        {
            history.RemoveAt(0);
        }

        signalBus.Fire<Signal.InventoryTrackerUpdate>();
    }

    [JetBrains.Annotations.NotNull]
    private Dictionary<ObjectType, int> GetItems() => objectTypeRepo.ItemTypes.ToDictionary(g => g, g => tagRepo.CountItems(g));
}
