/*
 * Holds an actor's candidate task types and yields them in the order the actor should try them.
 * Init must run first. It stores the actor, fills the work list from the actor type's selectable
 * task groups, and fills the idle list from the Idle group. Both lists are filled only when a
 * TaskTypeRepo was injected. GetBestTaskGenerator then lazily checks the actor's current needs and
 * preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

public class Profession {

    [InjectOptional] [CanBeNull] private TaskTypeRepo taskTypeRepo;
    [Inject] [NotNull] private TaskGroupRepo taskGroupRepo;

    [NotNull] [ItemNotNull] public readonly List<TaskType> workTasks = new List<TaskType>();
    [NotNull] [ItemNotNull] private readonly List<TaskType> idleTasks = new List<TaskType>();
    private ActorCC actor;

    [NotNull]
    public Profession Init([NotNull] ActorCC __actor, Faction f) {
        if (__actor == null) {
            throw new ArgumentNullException(nameof(__actor));
        }

        actor = __actor;

        if (taskTypeRepo != null) {
            // Work types are grouped by ascending task-group priority, and unknown or unselectable
            // groups are dropped.
            workTasks.AddRange(__actor.type.TaskGroups.Select(taskGroupRepo.Get).Where(tg => tg != null && tg.Selectable)
                .OrderBy(tg => tg.Priority).SelectMany(tg => taskTypeRepo.ByGroup(tg)));
            idleTasks.AddRange(taskTypeRepo.ByGroup(taskGroupRepo.Get("Idle")));
        }

        return this;
    }

    /// <summary>
    /// Tells the actor what tasks it should do next. MUST not return null - return an idle task instead.
    /// </summary>
    [NotNull]
    public IEnumerator<TaskType> GetBestTaskGenerator() {
        // Yields in this order: the solving actions for each low need, Equip, Unequip, work types
        // the actor marks both enabled and high priority, then every enabled work type (which
        // yields the high-priority ones again), and last one random idle type. A null actor yields
        // nothing.
        if (actor == null) {
            yield break;
        }

        //the needs
        foreach (Need need in actor.needCollection.needs) {
            if (!need.IsLow) continue;
            if (need.needtype.ActionsToSolve == null) {
                throw new ArgumentNullException("needtypeActionsToSolve");
            }

            if (taskTypeRepo != null) {
                foreach (TaskType job in need.needtype.ActionsToSolve.Select(taskTypeRepo.Get)) {
                    yield return job;
                }
            }
        }

        //equipment
        if (taskTypeRepo != null) {
            yield return taskTypeRepo.Get("Equip");
            yield return taskTypeRepo.Get("Unequip");
        }

        if (actor == null) {
            yield break;
        }

        //work jobs
        foreach (TaskType work in workTasks
            .Where(tt => actor.workSystem.preference.GetTaskPriority(tt.taskGroup) && actor.workSystem.preference.GetTaskHighPriority(tt.taskGroup))
            .OrderBy(tt => (float) tt.taskGroup?.Priority)) {
            yield return work;
        }

        foreach (TaskType work in workTasks
            .Where(tt => actor.workSystem.preference.GetTaskPriority(tt.taskGroup))
            .OrderBy(tt => (float) tt.taskGroup?.Priority)) {
            yield return work;
        }

        yield return idleTasks.Random();
    }
}
