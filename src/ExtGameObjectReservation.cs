using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

/// <summary>
/// Reservation of items, tiles and buildings through ReservedResources: an owner reserves
/// things so no one else takes them; the first owner keeps a thing until it is freed.
/// </summary>
public static class ExtGameObjectReservation
{
    /// <summary>
    /// Reserves the items for owner. An item another owner holds stays with that owner (logged).
    /// True if every item was free before.
    /// </summary>
    public static bool Reserve([NotNull] this object owner, [NotNull] params object[] items)
    {
        var allFree = items.All(Available);
        ReservedResources._Add(owner, items);
        return allFree;
    }

    /// <summary>
    /// As Reserve, but taking an item someone else holds is expected and not logged.
    /// </summary>
    public static bool ReserveSafe([NotNull] this object owner, [NotNull] params object[] items)
    {
        var allFree = items.All(Available);
        ReservedResources._AddSafe(owner, items);
        return allFree;
    }

    /// <summary>
    /// Frees the items, whoever holds them; owner only names the caller.
    /// </summary>
    public static void Free([NotNull] this object owner, [NotNull] params object[] items)
    {
        ReservedResources._Free(items);
    }

    /// <summary>
    /// Not reserved by anyone. Null is never available.
    /// </summary>
    [Pure]
    public static bool Available([CanBeNull] this object o) => o != null && ReservedResources.Available(o);

    [Pure]
    public static bool AvailableGeneric<T>([CanBeNull] this T o) => Available(o);

    [CanBeNull]
    [Pure]
    public static object ReservedBy<T>([CanBeNull] this T o) => o == null ? null : ReservedResources.ReservedBy(o);

    /// <summary>
    /// The live elements that nobody reserved.
    /// </summary>
    [NotNull]
    public static IEnumerable<T> AvailableElements<T>([NotNull] this IEnumerable<T> list) =>
        list.Where(e => e.IsNotNull() && Available(e));

    /// <summary>
    /// As AvailableElements, plus items that belts and inserters hold for one another
    /// (ReservedResources.OnlyForConveyorsAndInserters).
    /// </summary>
    [NotNull]
    public static IEnumerable<T> AvailableElementsForConveyorsAndInserters<T>([NotNull] this IEnumerable<T> list) =>
        list.Where(e => e.IsNotNull() && (Available(e) || ReservedBy(e) == ReservedResources.OnlyForConveyorsAndInserters));
}
