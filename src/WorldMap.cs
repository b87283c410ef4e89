/*
 * Holds the campaign islands and links each one to its three nearest neighbours. Visible uses
 * those links to decide which islands show.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class WorldMap
{
    [Inject] [NotNull] private GlobalInfo globalInfo;

    [NotNull]
    [ItemNotNull]
    public List<Island> islands = new();

    [NotNull]
    private IEnumerable<Island> NearestIslands([NotNull] Island a) => islands.Where(i => i != a)
        .OrderBy(i => (a.position - i.position).sqrMagnitude);

    public bool Visible(Island i)
    {
        if (i == null)
        {
            throw new System.NullReferenceException("i");
        }

        // Island 0 is always visible. Any other island is visible once visited or once an island
        // linked to it is visited.
        return (i.visited || i.num == 0) || i.linkedIslands.Any(j => j.visited);
    }

    public void GenerateIslandLinks()
    {
        foreach (var i in islands)
        {
            // Links are added in both directions, so an island that is near many others can end up
            // with more than three links.
            foreach (var j in NearestIslands(i).Take(3))
            {
                if (j == null)
                {
                  throw new System.NullReferenceException("b");
                }
                i.linkedIslands.SafeAdd(j);
                j.linkedIslands.SafeAdd(i);
            }
        }
    }
}
