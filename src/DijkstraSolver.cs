using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

/// <summary>
/// Allows to solve a dikjstra based path finding problem, but unlike Astar it doesn't require a grid-like structure.
///
/// So with this you can find the shortest path through for example a street-network
/// </summary>
/// <typeparam name="T">Nodes for the path finding need to implement this interface inorder to provide a generic way to interact with the network</typeparam>
public abstract class DijkstraSolver<T> where T : IDijkstraNode<T>
{
    /// <summary>
    /// Find all nodes in this network
    /// </summary>
    [NotNull]
    public abstract List<T> GetNodes();

    /// <summary>
    /// Finds the best way from a to b. Not that "nvia" is also a "from" to take into account
    /// </summary>
    [CanBeNull]
    public List<T> FindWay([NotNull] T from, [NotNull] T to, [CanBeNull] T nvia = default(T), [CanBeNull] Func<T, bool> NodeFilter = null)
    {
        // With a filter, nodes the filter rejects are never visited and cannot be used as from or
        // to.
        var nodes = NodeFilter == null ? GetNodes() : GetNodes().Where(NodeFilter);
        if (nodes == null) throw new Exception("Node list not initialised.");

        if (!nodes.Contains(from))
        {
            return null;
        }

        if (!nodes.Contains(to))
        {
            return null;
        }

        var shortestLinks = new Dictionary<T, T>();
        var boundary = new List<T> {from};

        var blockedLinksToTo = new List<T>();

        // The search runs breadth first, one hop per round, capped at 1000 rounds, so edges have
        // no weights and the first path found has the fewest hops.
        for (var a = 0; a < 1000 && boundary.Count > 0; a++)
        {
            var newBoundary = new List<T>();

            // Nodes that reach "to" through an unblocked link come back in a list; every other
            // newly reached node is recorded in shortestLinks and added to the next boundary.
            var list = FindNodesConnectedToBoundary(to, boundary, blockedLinksToTo, shortestLinks, newBoundary);

            foreach (var e in list)
            {
                // "to" is never stored by the neighbour search, so here it is pointed at each
                // candidate predecessor in turn.
                if (shortestLinks.ContainsKey(to)) shortestLinks.Remove(to);
                shortestLinks.Add(to, e);

                var path = new List<T>();
                path.Add(to);
                // The route is built backwards through shortestLinks until "from" is reached, with
                // a cap of 1000 steps in case of a cycle.
                for (var i = 0; (!path.Contains(from) && i < 1000); i++)
                {
                    var last = path.Last();
                    if (last == null) throw new NullReferenceException(nameof(last));
                    path.Add(shortestLinks[last]);
                }

                path.Reverse();

                // When nvia is given, a route is accepted only if it passes through nvia;
                // otherwise that last step into "to" is blocked and the next candidate is tried.
                if (nvia == null || path.Contains(nvia))
                {
                    return path;
                }
                else
                {
                    // don't go to target via this item.
                    blockedLinksToTo.Add(e);
                    shortestLinks.Remove(to);
                }
            }

            boundary = newBoundary;
        }

        // Null means no route within the round limit, or none that passes through nvia.
        return null;
    }

    [NotNull]
    static List<T> FindNodesConnectedToBoundary([NotNull] T to, [NotNull] List<T> boundary, [NotNull] List<T> blockedLinksToTo, [NotNull] Dictionary<T, T> shortestLinks, [NotNull] List<T> newBoundary)
    {
        var foundLinks = new List<T>();
        foreach (var currentNode in boundary)
        {
            foreach (var nextNode in currentNode.ConnectedNodes())
            {
                if (nextNode.Equals(to) && !blockedLinksToTo.Contains(currentNode))
                {
                    foundLinks.Add(currentNode);
                    continue; // because we don't want to overwrite the valid "previous" step we found
                }

                // The first time a node is reached it gets its shortest predecessor, so later
                // links to it are ignored.
                if (shortestLinks.ContainsKey(nextNode)) continue;
                shortestLinks.Add(nextNode, currentNode);
                newBoundary.Add(nextNode);
            }
        }

        return foundLinks;
    }
}
