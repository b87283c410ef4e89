/*
 * Runs an actor's work loop as a coroutine. Each pass takes the queued task, or else asks the
 * profession's generators until one yields a task, then executes it frame by frame and awards
 * task-group XP on success. The current task and a single queued task live in fields, and
 * assigning either one reserves its resources. For saving, the tasks and the preference become
 * JSON and the equipped tools become strings. On load the preference is overwritten at once, while
 * the tasks and tools are rebuilt in a delayed callback and then reassigned through SetTask and
 * QueueTask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class ActorWorkSystem : ISerializationCallbackReceiver
{
    [NonSerialized]
    public Actions.Task task;
    [NonSerialized]
    public Actions.Task queuetask;
    public TaskType currentTask; // will later be overridden through serialization
    [NonSerialized][NotNull]
    public ActorCC actor;

    [NotNull]
    public ActorWorkPreference preference;
    [NotNull][SerializeField]
    public ActorLevel levels;
    [NotNull]
    public ActorWorkSkillEvaluator skillEvaluator;

    [Inject]
    [NotNull]
    InjectionFastPath injectionFastPath;

    [CanBeNull]
    [InjectOptional]
    TaskTypeRepo taskCollection;

    [Inject]
    [NotNull]
    SignalBus signalBus;

    [CanBeNull][InjectOptional]
    SelectionController selectionController;

    /// <summary>
    /// String forms of the non-serialized state, filled in OnBeforeSerialize and read back after
    /// deserialization.
    /// </summary>
    [SerializeField]
    string _currentTask;
    [SerializeField]
    string _task;
    [SerializeField]
    string _queuetask;
    [SerializeField]
    string _workPreference;

    [SerializeField]
    List<string> _equippedTools;

    /// <summary>
    /// Preference and skill evaluator are built through the container so their injections run; the
    /// evaluator shares this same levels instance.
    /// </summary>
    public ActorWorkSystem([NotNull]ActorCC actor, [NotNull] ActorLevel levels, [NotNull] DiContainer diContainer)
    {
        if (!actor)
        {
            throw new ArgumentNullException(nameof(actor));
        }
        this.actor = actor;
        if (levels == null)
        {
            throw new ArgumentNullException(nameof(levels));
        }
        this.levels = levels;
        this.preference = diContainer.InstantiateParams<ActorWorkPreference>(actor);
        this.skillEvaluator = diContainer.InstantiateParams<ActorWorkSkillEvaluator>(actor, levels);
    }

    public void QueueTask(Actions.Task qtask)
    {
        if (qtask == null)
        {
            throw new NullReferenceException(nameof(qtask));
        }
        // Only one task can be queued, and a new call overwrites the previous one. The loop takes
        // it over once the current task is null.
        this.queuetask = qtask;
        this.queuetask.ReserveResources();
    }

    public void SetTask([NotNull] Actions.Task t)
    {
        this.task = t ?? throw new ArgumentNullException(nameof(t));
        this.task.ReserveResources();
    }

    public float GetMovementSpeed()
    {
        // Base speed times speed factor times a mood term 0.7 + SpeedMoodFactor × modifier,
        // floored at 0.5. With a factor of 0.2 and a modifier of -2, the term is 0.3, so 0.5 is
        // used.
        return this.actor.type.Speed * this.actor.speedFactor * Mathf.Max(0.5f, (0.7f + (this.actor.type.SpeedMoodFactor * this.actor.GetActorSpeedModifier())));
    }

    public void Abort()
    {
        if (this.task != null)
        {
            this.task.Abort(this.actor);
            // Cleared after aborting so the loop's next pass falls back to the queue or the
            // generators.
            this.task = null;
        }
    }

    void CheckLeaveHouse()
    {
        // The actor moves out once its house can no longer be reached.
        if (this.actor.house != null && !this.actor.CanAccess(this.actor.house))
        {
            this.actor.house.RemoveInhabitant(this.actor);
        }
    }

    /// <summary>
    /// When set, slow task generation is logged as an error instead of a warning.
    /// </summary>
    public static bool DebugTaskGenerationTime;

    /// <summary>
    /// Runs until the actor is gone or dead, or the handle is cancelled. With no task found, it
    /// waits half a second before the next pass.
    /// </summary>
    public IEnumerator TaskGeneratorLoop(bool immediately, [NotNull] ActorCC.ThreadHandle currentTaskLoop)
    {
        yield return null; // injection happens after the first frame, so all ActorWorkSystems would run their loops immediately on the first frame without this. :)
        if (!immediately)
        {
            // Without immediately, the start is delayed by a quarter second, which cancellation
            // cuts short.
            var waitUntil = Time.time + 0.25f;
            while (Time.time < waitUntil && !currentTaskLoop.cancelled)
            {
                yield return null;
            }
        }

        while (this.actor != null && this.actor.gameObject != null && !this.actor.dead && !currentTaskLoop.cancelled)
        {
            this.CheckLeaveHouse();

            if (this.task == null) // were previously interrupted or brand new actor
            {
                if (this.queuetask != null) // got set from UI
                {
                    if (this.queuetask.actions == null)
                    {
                        throw new NullReferenceException("queuetask.actions");
                    }

                    this.task = this.queuetask;
                    // Resources were already reserved in QueueTask; promotion reserves them again.
                    this.task.ReserveResources();
                    this.queuetask = null;
                }
                else
                {
                    var generators = this.actor.profession.GetBestTaskGenerator();
                    // Tries one generator per frame, in the profession's order, until one returns
                    // a task. A generator that returns null or throws just moves on to the next.
                    while (this.actor != null && this.task == null && generators.MoveNext())
                    {
                        if (currentTaskLoop.cancelled)
                        {
                            yield break;
                        }

                        var generator = generators.Current;

                        if (generator == null)
                        {

                            throw new NullReferenceException("generator");
                        }

                        try
                        {
                            var start = Time.time;
                            var startMS = Environment.TickCount;

                            var createdTask = generator.Generator(this.actor);

                            var endMS = Environment.TickCount;
                            // Milliseconds from TickCount are tracked, while the warning below
                            // compares game time taken from Time.time.
                            JobGenerationTimeTracker.Track(generator.name, endMS - startMS);

                            if (createdTask != null)
                            {
                                createdTask.tasktype = generator;
                                // Reserved here and once more inside SetTask.
                                createdTask.ReserveResources();
                                this.SetTask(createdTask);
                            }
                            var delta = Time.time - start;
                            if (delta > 0.05f)
                            {
                                var message = $"Excessive time spent on job generation for {this.actor.name} {generator.name}: {delta}";
                                if (DebugTaskGenerationTime)
                                {
                                    Debug.LogError(message);
                                }
                                else
                                {
                                    Debug.LogWarning(message);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(new Exception("Error creating task " + generator.name, e));
                        }

                        yield return null;
                    }
                }
            }

            if (this.task != null)
            {
                // A task without a task type counts as non-idle.
                this.actor.lastTaskWasIdleTask = this.task.tasktype?.idle ?? false;

                this.currentTask = this.task.tasktype;

                // The arrow update fires whenever the selected object is any actor, not only this
                // one.
                if (this.selectionController != null && this.selectionController.SelectedObject != null && this.selectionController.SelectedObject.HasComponent<ActorCC>())
                {
                    // new task set, display it in the arrow rendering
                    this.signalBus.Fire<Signal.ArrowUpdateRequest>();
                }

                IEnumerator taskExecute;
                if (this.task.tasktype != null && this.task.tasktype.taskGroup != null) // can be null when manually set
                {
                    if (this.actor == null || this.actor.gameObject == null || this.task == null)
                    {
                        yield break;
                    }

                    // Both chances come from the skill evaluator for the task's group. An
                    // exception during a step is logged and ends this task only, not the loop.
                    taskExecute = this.task.Execute(this.actor, this.skillEvaluator.GetTaskGroupSuccessChance(this.task.tasktype.taskGroup), this.skillEvaluator.GetTaskGroupCritChance(this.task.tasktype.taskGroup));
                    while (!currentTaskLoop.cancelled)
                    {
                        try
                        {
                            if (!taskExecute.MoveNext())
                            {
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(new Exception("Error in task execution for " + (this.actor ? this.actor.GetName() : "?"), e));
                            break;
                        }

                        yield return null;
                    }

                    // XP is 0.125 × XPfactor, given only if the task was not aborted and the loop
                    // not cancelled; an XPfactor of 2 gives 0.25.
                    if (this.task != null && this.task.tasktype != null && !this.task.aborted && !currentTaskLoop.cancelled)
                    {
                        this.levels.AddTaskGroupLevelXP(this.task.tasktype.taskGroup, 0.125f * this.task.XPfactor);
                    }
                }
                else
                {
                    if (this.actor == null)
                    {
                        yield break;
                    }

                    // Manual tasks run with full success and no crit chance, are not stopped by
                    // cancellation part way through, and give no XP.
                    taskExecute = this.task.Execute(this.actor, 1f, 0f);
                    while (taskExecute.MoveNext())
                    {
                        yield return null;
                    }
                }

                // Cleared whether the task finished, failed or was cancelled, so the next pass
                // looks for new work.
                this.task = null;
            }
            else
            {
                // This idle wait does not check for cancellation; the loop condition does that
                // afterwards.
                var waitUntil = Time.time + 0.5f;
                while (Time.time < waitUntil)
                {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Rebinds the actor and initializes levels and preference for it.
    /// </summary>
    public void Initialize([NotNull] ActorCC _actor)
    {
        if (_actor == null)
        {
            throw new ArgumentNullException(nameof(_actor));
        }

        this.actor = _actor;

        this.levels.Init(_actor);
        this.preference.Init(_actor);
    }

    public void WakeUp()
    {
        // if actor was sleeping on home, he should wake up
        if (this.task != null)
        {
            var l = this.task.actions;
            // Any Sleep action anywhere in the current task counts as sleeping, and the whole task
            // is aborted.
            if (l.Any(a => a is Actions.Sleep))
            {
                UnityEngine.Debug.Log("Waking up " + this.actor.GetName());
                this.Abort();
            }
        }
    }

    public void OnBeforeSerialize()
    {
        // Tools are stored through SerializationUtil, the current task type by name, and the
        // preference and both tasks as JSON.
        SerializationUtil.MonoBehaviourListToString(this.skillEvaluator.equippedTools, ref this._equippedTools);
        this._currentTask = this.currentTask?.name;
        this._workPreference = JsonUtility.ToJson(this.preference);

        this._task = JsonUtility.ToJson(this.task);
        this._queuetask = JsonUtility.ToJson(this.queuetask);
    }

    public void OnAfterDeserialize()
    {
        // Injects first so taskCollection can resolve the saved name; an empty or unknown name
        // leaves currentTask as it was deserialized.
        _ = this.Inject();
        if (this.taskCollection != null && !string.IsNullOrEmpty(this._currentTask) && this.taskCollection.Contains(this._currentTask))
        {
            this.currentTask = this.taskCollection.Get(this._currentTask);
        }
        if (this.preference == null)
        {
            throw new NullReferenceException(nameof(this.preference));
        }
        // Overwrites the existing preference object in place, so the instance built in the
        // constructor must already exist.
        JsonUtility.FromJsonOverwrite(this._workPreference, this.preference);
        if (this.preference == null)
        {
            throw new NullReferenceException(nameof(this.preference));
        }
        _ = this.preference.Inject();
        if (this.preference == null)
        {
            throw new NullReferenceException(nameof(this.preference));
        }

        // Tasks and tools refer to other objects, so they are rebuilt later, when the scheduled
        // callback runs.
        DelayedDeserializationBehaviour.Schedule(this.OnDelayedDeserialize);
    }

    /// <summary>
    /// Hold the rebuilt tasks between parsing and assignment.
    /// </summary>
    Actions.Task temptask;
    Actions.Task tempqueuetask;


    void OnDelayedDeserialize()
    {
        this.temptask = null;
        this.tempqueuetask = null;

        // Each task is parsed on its own; a failure is logged and leaves only that task null.
        if (this._task != null && this._task != "")
        {
            try
            {
                this.temptask = JsonUtility.FromJson<Actions.Task>(this._task);
                if (this.temptask != null)
                {
                    this.temptask.InjectFrom(this.injectionFastPath);
                    // Each action gets its delayed-deserialize step after the task has been
                    // injected.
                    foreach (var a in this.temptask.actions.NotNull())
                    {
                        a.OnDelayedDeserialize();
                    }
                }
            }
            catch (Exception e)
            {
                this.temptask = null;
                UnityEngine.Debug.LogException(new Exception($"Error deserializing _task", e));
            }
        }
        if (this._queuetask != null && this._queuetask != "")
        {
            try
            {
                this.tempqueuetask = JsonUtility.FromJson<Actions.Task>(this._queuetask);
                if (this.tempqueuetask != null)
                {
                    this.tempqueuetask.InjectFrom(this.injectionFastPath);
                    foreach (var a in this.tempqueuetask.actions.NotNull())
                    {
                        a.OnDelayedDeserialize();
                    }
                }
            }
            catch (Exception e)
            {
                this.tempqueuetask = null;
                UnityEngine.Debug.LogException(new Exception($"Error deserializing _queuetask", e));
            }
        }

        var tmp = new List<ToolCC>();
        SerializationUtil.StringToMonoBehaviourList<ToolCC>(this._equippedTools, tmp);
        // Tools that no longer resolve come back as null and are skipped.
        foreach (var item in tmp)
        {
            if (item != null)
            {
                item.Equip(this.actor);
            }
        }

        // Assigned through SetTask and QueueTask so that their resources are reserved again.
        if (this.temptask != null)
        {
            this.SetTask(this.temptask);
        }
        if (this.tempqueuetask != null)
        {
            this.QueueTask(this.tempqueuetask);
        }
    }
}
