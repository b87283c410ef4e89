using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// An endpoint in the logistics network that can offer items, request types and receive items onto
/// tiles.
/// </summary>
public interface ILogisticsClient : IWarningFlagTarget, ITypeFilterOwner, IPriorityOwner, INameOwner
{
    /// <summary>
    /// Returns a set of possible logistics clients to interact with.
    /// </summary>
    /// <returns></returns>
    [NotNull]
    List<ILogisticsClient> GetLogisticsTargets();

    /// <summary>
    /// List of GameObjects this container holds and wants to distribute via logistics
    /// </summary>
    /// <returns>Enumerator of that list</returns>
    [NotNull] [ItemNotNull]
    IEnumerable<GameObject> ProvidedItems();

    /// <summary>
    /// Get a target tile for a logistics (input) system. This method may lock the tile for some time!
    /// </summary>
    /// <param name="object">Object that will be moved</param>
    /// <param name="target">If null than this is not checked</param>
    /// <returns>null of not possible, tile if it is in bounds</returns>
    [CanBeNull]
    Tile AvailableTileForLogisticsSystem([NotNull] GameObject @object, [CanBeNull] ILogisticsClient target);
    /// <summary>
    /// Is there any request for anything for this container type?
    /// </summary>
    bool WantsToHaveAnything();

    /// <summary>
    /// Is the order for this exact type existing?
    /// </summary>
    /// <param name="_type">Type to query</param>
    /// <param name="logisticsSystem">if from the logistics system (for train stations etc.)</param>
    bool WantsToHave(ObjectType _type, bool logisticsSystem);

    /// <summary>
    /// List of type this stockpile wants
    /// </summary>
    /// <returns>Enumerator with types</returns>
    [NotNull]
    IEnumerable<ObjectType> RequestedTypes();

    /// <summary>
    /// The centre position, used as the client's location in the world.
    /// </summary>
    Vector3 GetCenter();

    /// <summary>
    /// Type of this container.
    /// </summary>
    Type BaseType();

    [CanBeNull]
    string GetGameObjectName();

    /// <summary>
    /// May be null for a client that has no scene object.
    /// </summary>
    [CanBeNull]
    Transform GetTransform();
}
