/*
 * Finds player colonists that count as idle, meaning their last task was the idle task and they
 * are not sleeping, and reports how many there are as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class IdleColonistCounter
{
    [Inject, NotNull] private FactionUtil factionUtil;
    [NotNull] private IEnumerable<ActorCC> Colonists => factionUtil.All(Faction.Player).Where(e => e != null && e.type.Colonist);

    [Pure]
    private bool Idle([NotNull] ActorCC a)
    {
        if (a == null) throw new ArgumentNullException("a");
        return a.lastTaskWasIdleTask && !a.IsSleeping;
    }

    [Pure, NotNull] public IEnumerable<ActorCC> IdleColonists()
    {
        // The query is lazy, so the faction list is filtered again on each enumeration.
        return Colonists.Where(Idle); 
    }

    [Pure]
    public string GetString()
    {
        return (IdleColonists().Count()).ToString();
    }
}
