/*
 * Holds an actor's per-task-group work flags and a separate high-priority flag for each group.
 * They decide which work the actor accepts and which tools it wants. Init fills the defaults from
 * the repository's task groups and the actor type. Getters that take a TaskGroupInfo insert a
 * false entry when one is missing, and the setters overwrite entries. The dictionaries are not
 * serialized directly: the callbacks mirror them into name and value lists and rebuild them
 * through TaskGroupRepo.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;


[Serializable]
[Bind(Bind.From.New, Bind.As.Transient)]
public class ActorWorkPreference : ISerializationCallbackReceiver
{
    [Inject, NotNull]
    private TaskGroupRepo taskGroupRepo;

    [Inject, NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [NonSerialized]
    [NotNull]
    public readonly Dictionary<TaskGroupInfo, bool> taskgrouppriority = new Dictionary<TaskGroupInfo, bool>();

    [NonSerialized]
    [NotNull]
    public readonly Dictionary<TaskGroupInfo, bool> taskgrouphighpriority = new Dictionary<TaskGroupInfo, bool>();

    [NotNull]
    public ActorCC actor;

	public ActorWorkPreference([NotNull]ActorCC actor)
	{
	    if (!actor) throw new ArgumentNullException(nameof(actor));
		this.actor = actor;
	}

	public bool IsFighter => GetTaskPriority("Combat");

	[Pure]
	public bool WantsToHaveTool([NotNull]string taskgroup)
	{
		return GetTaskPriority(taskgroup);
	}

	/// <summary>
	/// Any exception, such as an unknown name or a group with no entry, is logged and the result is
	/// false. This overload never inserts entries. Crafting also counts as enabled when
	/// Construction is on, so Crafting off with Construction on returns true.
	/// </summary>
	[Pure]
	public bool GetTaskPriority([NotNull]string name)
	{
		if (name == null) throw new ArgumentNullException(nameof(name));

		try
		{
			TaskGroupInfo tgi = taskGroupRepo.Get(name);

			if (taskgrouppriority[tgi])
			{
				return true;
			}

			if (name == "Crafting" && taskgrouppriority[taskGroupRepo.Get("Construction")])
			{
				return true;
			}
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogWarning($"Error in SafeGetPriority {e}");
		}

		return false;
	}

	/// <summary>
	/// A missing group is logged and stored as false, so the ContainsKey in the return is always
	/// true by then.
	/// </summary>
	public bool GetTaskPriority([NotNull]TaskGroupInfo taskGroupInfo)
	{
		if (!taskgrouppriority.ContainsKey(taskGroupInfo))
		{
			UnityEngine.Debug.LogWarning($"Missing entry for {taskGroupInfo} {taskGroupInfo}");
			taskgrouppriority.Add(taskGroupInfo, false);
		}

		return taskgrouppriority.ContainsKey(taskGroupInfo) && taskgrouppriority[taskGroupInfo];
	}

	public bool GetTaskHighPriority([NotNull]TaskGroupInfo taskGroupInfo)
	{
		if (!taskgrouphighpriority.ContainsKey(taskGroupInfo))
		{
			taskgrouphighpriority.Add(taskGroupInfo, false);
		}

		return taskgrouphighpriority.ContainsKey(taskGroupInfo) && taskgrouphighpriority[taskGroupInfo];
	}

	/// <summary>
	/// Rejects tools that already have an owner, non-player actors, and tools for task groups the
	/// actor has not enabled. It accepts when the actor has no tool for that task. Otherwise it
	/// accepts only a strictly higher BaseEffect, so 3 over 2 is true and equal values are false.
	/// </summary>
	public bool WantsToEquip([NotNull] ToolCC t)
	{
		if (t == null) throw new ArgumentNullException(nameof(t));

		if (t.owner != null)
		{
			return false;
		}

		if (t.type == null)
		{
			throw new NullReferenceException(nameof(t.type));
		}

		if (actor == null)
		{
			throw new NullReferenceException(nameof(actor));
		}

		if (actor.faction != Faction.Player)
		{
			return false;
		}

		if (!WantsToHaveTool(t.type.TaskType))
		{
			return false;
		}

		if (actor.workSystem == null)
		{
			throw new NullReferenceException(nameof(actor.workSystem));
		}

		if (actor.workSystem.skillEvaluator == null)
		{
			throw new NullReferenceException(nameof(actor.workSystem.skillEvaluator));
		}

		ToolCC current = actor.workSystem.skillEvaluator.ToolForJob(t.type.TaskType);

		if (current == null)
		{
			return true;
		}

		return current.type.BaseEffect < t.type.BaseEffect;
	}
	

	/// <summary>
	/// Uses Add, so calling it again, or after deserialization has filled the map, throws on the
	/// duplicate key.
	/// </summary>
	public void Init([NotNull]ActorCC initActor)
	{
		foreach (TaskGroupInfo tg in taskGroupRepo.TaskGroupsByPriority)
		{
			taskgrouppriority.Add(tg, DefaultTaskGroupPriority(initActor, tg));
		}


		// An actor type with exactly one task group always has that group enabled, whatever its
		// default says.
		if (initActor.type.TaskGroups.Length == 1)
		{
			string typeTaskGroup = initActor.type.TaskGroups[0];

			if (typeTaskGroup == null)
			{
				throw new ArgumentNullException(nameof(typeTaskGroup));
			}

			taskgrouppriority[taskGroupRepo.Get(typeTaskGroup)] = true;
		}
	}

	/// <summary>
	/// Groups the actor type does not list are off. Player actors use DefaultPriority, and every
	/// other faction uses DefaultPriorityForAnimals.
	/// </summary>
	private static bool DefaultTaskGroupPriority([NotNull]ActorCC actor, [NotNull]TaskGroupInfo tg)
	{
		if (!actor.type.TaskGroups.Contains(tg.name))
		{
			return false;
		}

		return actor.faction != Faction.Player ? tg.DefaultPriorityForAnimals : tg.DefaultPriority;
	}

    public void SetTaskGroup([NotNull]string task, bool active = true)
    {
        if (task == null) throw new ArgumentNullException(nameof(task));
        taskgrouppriority.AddReplace(taskGroupRepo.Get(task), active);
    }

    public void SetTaskGroup([NotNull]TaskGroupInfo task, bool active = true)
    {
        if (task == null) throw new ArgumentNullException(nameof(task));
        taskgrouppriority.AddReplace(task, active);
    }

    public void SetTaskHighPriority(TaskGroupInfo task, bool priority)
    {
        if (task == null) throw new ArgumentNullException(nameof(task));
        taskgrouphighpriority.AddReplace(task, priority);
    }

    public void OnBeforeSerialize()
    {
        // Clearing the lists first means a null dictionary serializes as null lists rather than
        // leaving earlier data in place.
        this._taskgrouppriorityK = null;
        this._taskgrouppriorityV = null;
        this._taskgrouphighpriorityK = null;
        this._taskgrouphighpriorityV = null;


        if (taskgrouppriority != null)
        {
            _taskgrouppriorityK = taskgrouppriority.Where(e => e.Key != null).Select(e => e.Key.name).ToList();
            _taskgrouppriorityV = taskgrouppriority.Where(e => e.Key != null).Select(e => e.Value).ToList();
        }

        if (taskgrouphighpriority != null)
        {
            _taskgrouphighpriorityK = taskgrouphighpriority.Where(e => e.Key != null).Select(e => e.Key.name).ToList();
            _taskgrouphighpriorityV = taskgrouphighpriority.Where(e => e.Key != null).Select(e => e.Value).ToList();
        }
    }

    public void OnAfterDeserialize()
    {

        // A map is replaced only when both of its lists are present, and otherwise it keeps its
        // current contents. A null name throws, and a value list shorter than its name list makes
        // ElementAt throw.
        if (_taskgrouppriorityK != null && _taskgrouppriorityV != null)
        {
            taskgrouppriority.Clear();
            
            for (int i = 0; i < _taskgrouppriorityK.Count; i++)
            {
                string elementAt = _taskgrouppriorityK.ElementAt(i);

                if (elementAt == null)
                {
                    throw new ArgumentNullException(nameof(elementAt));
                }

                taskgrouppriority.Add(
                    taskGroupRepo.Get(elementAt), _taskgrouppriorityV.ElementAt(i));
            }
        }

        if (_taskgrouphighpriorityK != null && _taskgrouphighpriorityV != null)
        {
            taskgrouphighpriority.Clear();

            for (int i = 0; i < _taskgrouphighpriorityK.Count; i++)
            {
                string elementAt = _taskgrouphighpriorityK.ElementAt(i);

                if (elementAt == null)
                {
                    throw new ArgumentNullException(nameof(elementAt));
                }

                taskgrouphighpriority.Add(
                    taskGroupRepo.Get(elementAt), _taskgrouphighpriorityV.ElementAt(i));
            }
        }
    }

    [SerializeField]
    private List<string> _taskgrouppriorityK;

    [SerializeField]
    private List<bool> _taskgrouppriorityV;

    [SerializeField]
    private List<string> _taskgrouphighpriorityK;

    [SerializeField]
    private List<bool> _taskgrouphighpriorityV;
}
