using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A storage container that is also a logisticsgiving client; it exposes its tiles and its
/// remaining capacity.
/// </summary>
public interface IGoodContainer : ILogisticsClient
{
    /// <summary>
    /// The type may be null; the flags skip the type filter or harbour reservations when set. Never
    /// returns null.
    /// </summary>
    [NotNull]
    IEnumerable<Tile> GetFreeTiles([CanBeNull] ObjectType otype, bool ignoreFilter = false,
        bool ignoreHarbourReservation = false);

    [NotNull]
    IEnumerable<Tile> GetTiles();


    /// <summary>
    /// Total store capacity
    /// </summary>
    /// <param name="output">Output type</param>
    /// <param name="logisticsSystem">When logistics system checks for types</param>
    bool CanTakeMoreOf([NotNull] ObjectType output, bool logisticsSystem = false);

    /// <summary>
    /// Indicator for how much the store is filled. Only used for trains at the moment (in terms of coal and stuff). Users cannot lock that, so logistics can do their work.
    /// </summary>
    /// <returns></returns>
    float FillState();
}
