/*
 * Holds one ActorCC list per faction, created empty in the constructor. All hands out the live
 * list, so every caller shares and mutates the same instance.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Base;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New)]
public class FactionUtil
{
    [NotNull]
    Dictionary<Faction, List<ActorCC>> lists = new Dictionary<Faction,List<ActorCC>>();

    private FactionUtil()
    {
        lists.Add(Faction.Player, new List<ActorCC>());
        lists.Add(Faction.Enemy, new List<ActorCC>());
        lists.Add(Faction.Neutral, new List<ActorCC>());
    }
    

    [NotNull]
    [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
    public List<ActorCC> All(in Faction faction)
    {
        // Only Player, Enemy and Neutral have lists, and any other faction makes the indexer
        // throw.
        return lists[faction].NN("All.faction");
    }
}
