/*
 * Supplies the values and actions a settler work panel binds to: whether an actor can do a task
 * group, toggling that group's enabled and high-priority flags, tooltip text, the level label, and
 * a colour per need. Most methods accept a null actor and return a neutral result such as false,
 * null, an empty string or the impossible colour. ActorCanPerformTaskGroup gates the methods that
 * read skill data. TaskGroupToggle fires TaskPriorityChanged after any call with a non-null actor,
 * even when nothing changed.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class SettlerUIFunctions
{
    [Inject, NotNull] private UIRepo uiRepo;
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private InputUtil inputUtil;
    [Inject, NotNull] private FactionUtil factionUtil;
    [Inject, NotNull] private SignalBus signalBus;

    public bool ActorCanPerformTaskGroup([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
    {
        // The null check and the type lookup use the result of Real(), not the actor passed in, so
        // an actor that Real() maps to null can do no task group.
        ActorCC a = actor.Real();
        if (a == null) return false;
        return a.type.TaskGroups.Contains(tg.name);
    }

    public void TaskGroupToggle([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
    {
        if (actor == null) return;
        if (this.ActorCanPerformTaskGroup(actor, tg))
        {
            ActorWorkSystem workSystem = actor.workSystem;
            // With Control or Shift held, the click flips only the high-priority flag and also
            // enables the group, so a group made high priority this way is never left disabled;
            // for example, a disabled, normal group becomes enabled and high priority.
            if (inputUtil.control() || inputUtil.shift())
            {
                bool p = !workSystem.preference.GetTaskHighPriority(tg);
                workSystem.preference.SetTaskGroup(tg, true);
                workSystem.preference.SetTaskHighPriority(tg, p);
            }
            else
            {
                // A plain click flips the enabled flag. Disabling also clears high priority, and
                // if the actor's current task belongs to this group, its work system is reset so
                // it does not keep working a disabled group.
                bool p = !workSystem.preference.GetTaskPriority(tg);
                workSystem.preference.SetTaskGroup(tg, p);
                if (!p)
                {
                    workSystem.preference.SetTaskHighPriority(tg, false);
                }
                if (!p && workSystem.currentTask != null && workSystem.currentTask.taskGroup == tg)
                {
                    actor.ResetWorkSystem();
                }
            }
        }
        // Reached even when the actor cannot perform the group, so listeners refresh after every
        // click on a non-null actor.
        signalBus.Fire<Signal.TaskPriorityChanged>();
    }
    
    /// <summary>
    /// The skill line shows the floored unprocessed level and the base multiplier rounded to one
    /// decimal, for example 1.26 → 12.6 → 13 → 1.3. The chances are scaled to percent without
    /// rounding. Returns null when the actor cannot perform the group.
    /// </summary>
    [CanBeNull] public ToolTipInfo TaskGroupTooltip([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
    {
        if(actor != null && ActorCanPerformTaskGroup(actor, tg))
        {
            return new ToolTipInfo(
                tg.LocalizedName,
                tg.LocalizedDesc,
                $"##Skill: {Mathf.FloorToInt(actor.workSystem.levels.GetTaskGroupLevelBaseUnprocessed(tg))} (x{Mathf.Round(actor.workSystem.levels.GetTaskGroupLevelBase(tg) * 10f) / 10f})",
                $"##successchance: {(actor.workSystem.skillEvaluator.GetTaskGroupSuccessChance(tg) * 100f)}%",
                $"##critchance: {(actor.workSystem.skillEvaluator.GetTaskGroupCritChance(tg) * 100f)}%"
            );
        }

        return null;
    }

    public bool TaskGroupActive([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg) => 
        actor != null && actor.workSystem.preference.GetTaskPriority(tg);

    public bool TaskGroupHighPriority([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg) =>
        actor != null && actor.workSystem.preference.GetTaskHighPriority(tg);
    
    [NotNull] public string TaskGroupLevel([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
    {
        if(actor == null)
        {
            return "";
        }
        if (!this.ActorCanPerformTaskGroup(actor, tg))
        {
            return "";
        }
        // A "+" suffix marks high priority; for example, a level of 4.6 with high priority gives
        // "5+".
        string text = this.TaskGroupHighPriority(actor, tg) ? "+" : "";
        return Mathf.RoundToInt(actor.workSystem.skillEvaluator.GetTaskGroupLevel(tg)).ToString() + text;
    }

    public bool TaskGroupPossible([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg) => 
        this.ActorCanPerformTaskGroup(actor, tg);

    public Color NeedColor([CanBeNull] ActorCC actor, [NotNull] NeedType nt)
    {
     // A non-null actor lacking this need gets the impossible colour. A null actor skips this
     // check and reaches the lookup below, where a null result also yields the impossible colour.
     if (actor != null && !actor.needCollection.HasNeed(nt.name))
     {
         return uiRepo.colorImpossible;
     }
     Need need = actor.Real()?.needCollection.Get(nt.name);
              if(need == null) return uiRepo.colorImpossible;
     
     // Fulfilled needs get green, needs that are low but not critical get yellow, and every other
     // case, including critical ones, gets red.
     if(need.IsFulfilled) return new Color(0.38f, 0.6f, 0.38f);
     if(need.IsLow && !need.IsCritical) return new Color(0.6f, 0.6f, 0.36f);
     return new Color(0.8f, 0.5f, 0.5f);
    }

    /// <summary>
    /// Ignores selectedActor and shows only the need type's own name and description.
    /// </summary>
    [NotNull] public ToolTipInfo NeedTooltip([CanBeNull] ActorCC selectedActor, [NotNull] NeedType nt) => new ToolTipInfo(
        nt.localizedName,
        nt.localizedDesc
        );
}
