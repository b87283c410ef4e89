using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;

public partial class BehavioursCombat
{
    /// <summary>
    /// Walks to the nearest living foe that can take damage and strikes it; null when there is
    /// none.
    /// </summary>
    [CanBeNull]
    private Task CreateAttackTask([NotNull] ActorCC actor, [NotNull] IEnumerable<ActorCC> enemies)
    {
        var enemy = enemies
            .Where(e => e != null && e != actor && !e.dead && e.GetComponent<HitpointCC>() != null)
            .OrderBy(e => actor.Dist2(e))
            .FirstOrDefault();
        if (enemy == null) return null;

        return taskFactory.Task().Init(
            taskFactory.Goto().Init(enemy.gameObject),
            taskFactory.Attack().Init(enemy.GetComponent<HitpointCC>().NN("hitpoints"))
        ).SetTexts(enemy.GetObjectType().localizedName);
    }
}
