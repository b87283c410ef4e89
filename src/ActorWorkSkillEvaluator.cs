/*
 * Derives an actor's per-task-group level, success chance and crit chance from ActorLevel, and
 * manages the list of tools the actor holds. A tool is matched to a job by comparing its type's
 * TaskType to a group string. Unequipping removes the tool from the list, releases it from the
 * actor, reparents it and drops it on a nearby tile. Each instance receives the actor and its
 * levels in the constructor, while the tile enumerator and object manager are injected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Transient)]
public class ActorWorkSkillEvaluator
{
    [Inject]
    [NotNull]
    TileEnumerator tileEnumerator;

    [Inject]
    [NotNull]
    GameObjectManager gameObjectManager;

    [NotNull]
    readonly ActorCC actor;

    [NotNull]
    readonly ActorLevel levels;

    [NotNull]
    public List<ToolCC> equippedTools = new List<ToolCC>();

    public ActorWorkSkillEvaluator([NotNull] ActorCC actor, [NotNull] ActorLevel levels)
    {
        this.actor = actor;
        this.levels = levels;
    }

    [Pure]
    public float GetTaskGroupLevel([NotNull] TaskGroupInfo tg)
    {
        // Clamps to at least 1, so a base level of 0.4 gives 1 while 3.2 stays 3.2.
        return Mathf.Max(1f, this.levels.GetTaskGroupLevelBase(tg));
    }

    /// <summary>
    /// Static flag shared by every evaluator; when set, the success chance is 1 whatever the level.
    /// </summary>
    public static bool AlwaysSucceed;

    [Pure]
    public float GetTaskGroupSuccessChance([NotNull] TaskGroupInfo tg)
    {
        if (AlwaysSucceed)
        {
            return 1f;
        }

        // Linear in the base level: level 0 gives 0.5 and level 4 gives 0.5 + 0.2 = 0.7.
        return 0.5f + (this.levels.GetTaskGroupLevelBase(tg) * 0.05f);
    }

    [Pure]
    public float GetTaskGroupCritChance([NotNull] TaskGroupInfo tg)
    {
        // Adds 2.5 percentage points per level, rounded down to a whole percent: level 3 gives
        // floor(7.5) / 100 = 0.07.
        return Mathf.Floor(this.levels.GetTaskGroupLevelBase(tg) * 2.5f) / 100;
    }

    [CanBeNull]
    public ToolCC ToolForJob([NotNull] string group)
    {
        // Returns the first match in list order, skipping null entries, or null when nothing
        // matches.
        return this.equippedTools.FirstOrDefault(t => t != null && t.type.TaskType == group);
    }

    public void TryUnequip([NotNull] string group)
    {
        var tool = this.ToolForJob(group);
        if (tool != null)
        {
            this.TryUnequip(tool);
        }
    }

    public void TryUnequip([NotNull] ToolCC equippedToolOrWeapon)
    {
        if (!this.equippedTools.Contains(equippedToolOrWeapon))
        {
            // A tool missing from the list is only logged; the removal, release and drop below
            // still run.
            UnityEngine.Debug.LogException(new Exception($"Tool was not equipped but shall be unequipped: {equippedToolOrWeapon}"));
        }
        this.equippedTools.SafeRemove(equippedToolOrWeapon);
        this.actor.Free(equippedToolOrWeapon.gameObject);
        // Falls back to the actor's own tile when no accessible free tile is found, and throws
        // only if both are null.
        var tile = this.tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(this.actor) ?? this.actor.GetTile();
        if (tile == null)
        {
            throw new NullReferenceException(nameof(tile));
        }

        // A parent is looked up by object type only for objects that have meta.
        GameObject parent = null;
        if (equippedToolOrWeapon.gameObject.HasMeta())
        {
            var objectType = equippedToolOrWeapon.GetObjectType();
            parent = this.gameObjectManager.GetParentFor(objectType);
        }
        equippedToolOrWeapon.gameObject.SetParent(parent, true);

        var goboxcoll = equippedToolOrWeapon.GetComponent<BoxCollider>();
        if (goboxcoll != null)
        {
            goboxcoll.enabled = true;
        }
        // A drop onto tile (0,0) is logged together with both candidate tiles, but the drop still
        // goes ahead.
        if (tile.x == 0 && tile.y == 0)
        {
            UnityEngine.Debug.LogException(new Exception($"Dropping tool {equippedToolOrWeapon} from {this.actor} to {tile}; {this.actor.GetTile()} {this.tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(this.actor)}"));
        }
        var droppedObject = equippedToolOrWeapon.gameObject;
        tile.ProcessDrop(in droppedObject);
        // The owner is cleared last, after the tile has processed the drop.
        equippedToolOrWeapon.owner = null;
    }

    [Pure]
    public int GetToolLevel([NotNull] string taskgroup)
    {
        var tool = this.ToolForJob(taskgroup);
        // Level 1 when no tool is held for the group; otherwise the tool type's BaseEffect.
        return tool == null ? 1 : tool.type.BaseEffect;
    }
}
