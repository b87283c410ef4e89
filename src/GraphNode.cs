/*
 * Graph node contract in which each node lists the nodes connected to it.
 */
using System.Collections.Generic;

public interface GraphNode<T>
{
    IEnumerable<GraphNode<T>> GetConnectedNodes();
}
