using System.Collections.Generic;
using JetBrains.Annotations;

/// <summary>
/// A node used in Dijkstra searches; the neighbours it lists carry the walking cost.
/// </summary>
public interface IDijkstraNode<T>
{
    /// <summary>
    /// Cost for walking should be in here
    /// </summary>
    [NotNull]
    IEnumerable<T> ConnectedNodes();
}
