/*
 * Holds an ordered route of logistics clients from a start node to a destination. The second
 * constructor copies an existing path without its null entries and appends one node. To returns
 * the last node as the destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class LogisticsPath : List<ILogisticsClient>
{
    ILogisticsClient pathoutput;

    public LogisticsPath([NotNull] params ILogisticsClient[] nodes)
    {
        if (nodes == default) throw new ArgumentNullException(nameof(nodes));
        AddRange(nodes);
    }

    /// <summary>
    /// Builds a new path one hop longer than firstpath and leaves firstpath unchanged.
    /// </summary>
    public LogisticsPath([NotNull] LogisticsPath firstpath, [NotNull] ILogisticsClient newnode)
    {
        if (firstpath == default) throw new ArgumentNullException(nameof(firstpath));
        if (newnode == default) throw new ArgumentNullException(nameof(newnode));
        if (newnode == null) throw new NullReferenceException(nameof(newnode));

        foreach (var node in firstpath.Where(e => e != default))
        {
            Add(node);
        }

        Add(newnode);
    }

    public override string ToString()
    {
        return ExtCollections.Cat(this.Select(e => e?.ToString()), ",");
    }
}

public static class LogisticsPathExt
{
    [NotNull]
    public static ILogisticsClient To([NotNull] this LogisticsPath lp)
    {
        if (lp == null) throw new ArgumentNullException(nameof(lp));
        
        // Last throws on an empty path.
        var last = lp.Last();
        
        if (last == default)
        {
            throw new ArgumentNullException("to");
        }

        return last;
    }
}
