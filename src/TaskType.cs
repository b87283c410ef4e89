/*
 * Unchanging record pairing a task name and group with the delegate that builds an Actions.Task
 * for a given actor, plus an idle flag.
 */
using JetBrains.Annotations;
using UnityEngine;

public class TaskType
{
    public delegate Actions.Task Gen(ActorCC actor);

    [NotNull] public readonly Gen Generator;
    [NotNull] public readonly TaskGroupInfo taskGroup;
    [NotNull] public readonly string name;
    public readonly bool idle;

    public TaskType([NotNull] Gen generator, [NotNull] TaskGroupInfo taskGroup, [NotNull] string name, bool _idle = false)
    {
        Generator = generator;
        this.taskGroup = taskGroup;
        this.name = name;
        idle = _idle;
    }
}
