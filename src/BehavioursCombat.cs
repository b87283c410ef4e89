/*
 * Builds combat tasks for two kinds of attacker, plus a practice task for colony actors. A combat
 * robot attacks enemy actors close to it, and any enemy claim guarding a targeted enemy is
 * revealed. An enemy listed in a claim attacks robots that stand in that claim's range and have it
 * as their nearest claim. Both paths pass their candidate targets to CreateAttackTask and return
 * null when it yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public partial class BehavioursCombat
{
    [Inject] [NotNull] private List<ActorCC> actors;
    [Inject] [NotNull] private List<CombatRobotCC> robots;
    [Inject] [NotNull] private List<EnemyClaimCC> enemyClaims;
    [Inject] [NotNull] private Localization localization;
    [Inject] [NotNull] private TaskFactory taskFactory;
    [Inject] [NotNull] private NavigationUtil navigationUtil;
    [Inject] [NotNull] private List<TrainingDummyCC> trainingDummies;

    /// <returns>Returns null if actor cannot attack.</returns>
    [CanBeNull]
    public Task Attack([NotNull] ActorCC actor)
    {
        if (actor.GetComponent<CombatRobotCC>() != null)
        {
            // Dist2 is compared against 25, a squared distance, so only enemies closer than 5
            // units are candidates.
            var enemies = actors.Where(a => a != null && a.faction == Faction.Enemy && actor.Dist2(a) < 25);
            var task = CreateAttackTask(actor, enemies);
            if (task != null)
            {
                foreach (var action in task.actions)
                    if (action is Attack attack && attack.enemy != null)
                    {
                        var enemycc = attack.enemy.GetComponent<ActorCC>();
                        if (enemycc != null)
                        {
                            // SingleOrDefault throws if two claims list the same enemy, so each
                            // enemy is expected in at most one claim.
                            var claim = enemyClaims.SingleOrDefault(c =>
                                c != null && c.enemiesToDefeat.Contains(enemycc));
                            if (claim != null) claim.Reveal();
                        }
                    }
            }

            return task;
        }

        if (actor.faction == Faction.Enemy)
        {
            var claim = enemyClaims.SingleOrDefault(c => c != null && c.enemiesToDefeat.Contains(actor));
            if (claim != null)
            {
                // All distances here are squared. With ClaimRange 8, a robot must be within 8
                // units (Dist2 < 64) and not on an enemy tile; a robot with no tile counts as
                // Neutral. No other claim may be more than 0.1 squared units closer to the robot
                // than this one.
                var possibleAttackers = robots.Where(r =>
                    r != null && r.Dist2(claim) < claim.type.ClaimRange * claim.type.ClaimRange &&
                    (r.GetTile()?.faction ?? Faction.Neutral) != Faction.Enemy &&
                    enemyClaims.Where(c2 => c2 != null).Min(c2 => c2.Dist2(r)) <= claim.Dist2(r) + 0.1f);
                var task = CreateAttackTask(actor,
                    possibleAttackers.Select(e => e.GetComponent<ActorCC>()));
                if (task != null)
                {
                    claim.Reveal();
                    navigationUtil.UpdateNavigationAlgorithm(actor.gameObject);
                    return task;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Colony actors practise at the nearest enabled, unreserved training dummy; null when there
    /// is none.
    /// </summary>
    [CanBeNull]
    public Task CombatTrain([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player) return null;
        // Only active dummies the actor can access are considered, nearest first; the task walks
        // there and then trains on it.
        var dummy = trainingDummies.AvailableElements().Where(d => d.active && actor.CanAccess(d)).OrderByDistanceTo(actor).FirstOrDefault();
        if (dummy == null) return null;
        return taskFactory.Task().Init(taskFactory.Goto().Init(dummy.gameObject), taskFactory.CombatTrain().Init(dummy));
    }
}
