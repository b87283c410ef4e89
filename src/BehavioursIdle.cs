/*
 * Provides idle and wandering tasks for actors with nothing else to do. Wander tries three
 * strategies in order and returns the first non-null task. A pasture animal walks to a random tile
 * of its pasture; an actor standing where it lacks access heads back to a claim of its own side;
 * otherwise the actor picks a random wanderable tile nearby. Combat robots never wander, and
 * wandering tasks give no experience.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class BehavioursIdle
{
    [Inject]
    [NotNull]
    [ItemNotNull]
    private List<PlayerClaimCC> claimControllers;

    [Inject]
    [NotNull]
    [ItemNotNull]
    private List<RecruitingCC> recruitingFlags;

    [Inject]
    [NotNull]
    [ItemNotNull]
    private List<EnemyClaimCC> enemyClaims;

    [Inject] [NotNull] private TileEnumerator tileEnumerator;
    [Inject] [NotNull] private TaskFactory taskFactory;
    [Inject] [NotNull] private FactionUtil factionUtil;

    /// <summary>
    /// Always returns a task; the actor parameter is not used.
    /// </summary>
    [CanBeNull]
    public Task Idle([NotNull] ActorCC actor)
        => taskFactory.Task().Init(taskFactory.Idle());

    [CanBeNull]
    public Task Wander([NotNull] ActorCC actor)
    {
        // Combat robots are excluded from every wander strategy.
        if (actor.GetComponent<CombatRobotCC>() != null)
            return null;

        return WanderToPasture(actor)
               ?? WanderBackHome(actor)
               ?? WanderRandomly(actor);
    }

    [CanBeNull]
    private Task WanderToPasture([NotNull] ActorCC actor)
    {
        var pastureAnimal = actor.GetComponent<PastureAnimalCC>();
        if (pastureAnimal != null && pastureAnimal.pasture != null)
        {
            // A pasture with no tiles yields null here, and Wander falls through to the next
            // strategy.
            var nextTile = pastureAnimal.pasture.tiles.RandomOrDefault();
            if (nextTile != null)
            {
                return taskFactory.Task().Init(
                    taskFactory.Wander().Init(nextTile, false, 300, .9f)
                ).GivesNoXP();
            }
        }

        return null;
    }

    [CanBeNull]
    private Task WanderBackHome([NotNull] ActorCC actor)
    {
        var tile = actor.GetTile();
        if (tile == null)
            return null;
        // Player actors outside their accessible area walk to a random claim of their own faction
        // whose color the actor's color restriction allows.
        if (actor.faction == Faction.Player && !actor.CanAccess(tile))
        {
            var randomClaimCC = claimControllers
                .Where(cc => cc.Meta().faction == actor.faction && actor.colorRestriction.ColorIsActive(cc.color))
                .RandomOrDefault();

            if (randomClaimCC != null && randomClaimCC.gameObject != null)
            {
                // The claim's tile converts implicitly to a world position for the Wander action.
                Vector3 newPosition = randomClaimCC.gameObject.GetTile();
                return taskFactory.Task().Init(
                    taskFactory.Wander().Init(newPosition)
                ).GivesNoXP();
            }
        }

        // Enemy actors out of bounds return to the first enemy claim that lists them among its
        // enemies to defeat.
        if (actor.faction == Faction.Enemy && !actor.CanAccess(tile))
            foreach (var enemyClaim in enemyClaims)
            {
                if (enemyClaim.enemiesToDefeat.Contains(actor))
                {
                    var enemyTile = enemyClaim.GetTile();
                    if (enemyTile != null)
                    {
                        return taskFactory.Task().Init(
                            taskFactory.Wander().Init((Vector3) enemyTile)
                        ).GivesNoXP();
                    }
                }
            }

        // Null here when the actor's tile is accessible or no home target was found, letting
        // Wander fall back to a random stroll.
        return null;
    }

    [CanBeNull]
    private Task WanderRandomly([NotNull] ActorCC actor)
    {
        // When no wanderable tile is found around the actor, this returns null and so does Wander.
        var randomTiles = tileEnumerator.RandomTileAroundWhere(actor.gameObject, TileExt.IsWanderable);
        if (randomTiles != null)
        {
            return taskFactory.Task().Init(
                taskFactory.Wander().Init(randomTiles, false, 300, .9f)
            ).GivesNoXP();
        }

        return null;
    }
}
