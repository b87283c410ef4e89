/*
 * Assigns work preferences and zone permissions to player-faction actors while the AssistMode
 * setting is on. A recurring callback waits for a finished world that was not loaded from file,
 * then checks once whether any player actor has Mining enabled. If none has, it runs ForceCheck
 * over the whole faction. ForceCheck either enables every qualified task group for recruited
 * actors, or hands each unclaimed group to the most skilled actors and opens all zones. Either way
 * it then fires the taming and task-priority signals so that listeners refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;


[Bind(Bind.From.New, Bind.As.Single, false, null, null, (short)5, false)]
public class AssistedModeDaemon
{
	[Inject] [NotNull] private PlayerSettings settings = default;
	[Inject] [NotNull] private FactionUtil factionUtil = default;
	[Inject] [NotNull] private TaskGroupRepo taskGroupRepo = default;
	[Inject] [NotNull] private ObjectTypeRepo objectTypeRepo = default;

	[InjectOptional]
	private WorldController worldController = default;

	[Inject] [NotNull] private SignalBus signalBus = default;

	/// <summary>
	/// Public switch for callers: when true, ForceCheck leaves the actors' zone restrictions
	/// untouched.
	/// </summary>
	public bool skipZones;

	private bool professionChecked;

	[Inject]
	private void Init([NotNull] EveryFifthSecondManager everyFifthSecond)
	{
		// Registers Check as a recurring callback under the label "AssistedMode".
		everyFifthSecond.Register(Check, null, "AssistedMode");
	}

	private void Check()
	{
		if ((bool)this.settings.AssistMode && this.worldController != null && this.worldController.IsFinished && !this.worldController.loadedFromFile && !this.professionChecked)
		{
			this.CheckProfessions();
		}
	}

	private void CheckProfessions()
	{
		// Set before the test, so the check never repeats even when no assignment was needed;
		// nothing in this class clears it.
		this.professionChecked = true;
		if (this.NeedsAssignment())
		{
			this.ForceCheck(false, this.factionUtil.All(Faction.Player));
		}
	}

	public void ForceCheck(bool callAfterRecruiting, [NotNull] List<ActorCC> actorsToRecruit)
	{
		// A missing world controller does not block this; only an unfinished world does.
		if ((bool)this.settings.AssistMode && (this.worldController == null || this.worldController.IsFinished))
		{
			if (callAfterRecruiting)
			{
				// Recruiting path: enables groups per actor and neither rebalances the rest of the
				// faction nor opens zones.
				this.AddAllTaskGroups(actorsToRecruit);
			}
			else
			{
				this.AddTaskGroups(callAfterRecruiting);
				this.AddAllZones(actorsToRecruit);
			}

			// Both signals fire on either path, so UI and systems listening for priority or taming
			// changes re-read the new state.
			this.signalBus.Fire<Signal.TamingStateChanged>();
			this.signalBus.Fire<Signal.TaskPriorityChanged>();
		}
	}

	private void AddAllTaskGroups([NotNull] List<ActorCC> actors)
	{
		var taskGroups = ("Agriculture,Construction,Crafting,Combat,Logistics,Pasture,Mining,Needs,Power".Split(new[] { ',' }))
		                  .Select(taskGroupRepo.Get)
		                  .Where(tg => tg.Selectable);
		
		foreach (var actor in actors)
		foreach (var taskGroup in taskGroups)
		{
			if (taskGroup == null || actor == null)
				continue;
			if (!actor.type.TaskGroups.Contains(taskGroup.name))
				continue;
			// An actor with base level 0.5 in a group is skipped, even though its type supports
			// that group.
			if (actor.workSystem.levels.GetTaskGroupLevelBase(taskGroup) < 1f)
				continue;
			actor.workSystem.preference.SetTaskGroup(taskGroup, true);
		}
	}

	public void ForceCheckDirect()
	{
		// Unlike ForceCheck, this skips the AssistMode and world-finished checks and never opens
		// zones.
		this.AddTaskGroups(false);
		this.signalBus.Fire<Signal.TamingStateChanged>();
		this.signalBus.Fire<Signal.TaskPriorityChanged>();
	}

	private void AddAllZones([NotNull] List<ActorCC> actors)
	{
		if (this.skipZones)
		{
			return;
		}

		foreach (var actor in actors)
		{
			actor.colorRestriction.AddAll();
		}
	}

	private bool NeedsAssignment()
	{
		// True only when no non-null player actor has the Mining group's priority flag set.
		return !this.factionUtil.All(Faction.Player).Any(a => a != null && a.workSystem.preference.GetTaskPriority(this.taskGroupRepo.Get("Mining")));
	}

	private void AddTaskGroups(bool callAfterRecruiting)
	{
		var taskGroups = ("Agriculture,Construction,Crafting,Combat,Logistics,Pasture,Mining,Needs,Power".Split(new[] { ',' }))
		                  .Select(this.taskGroupRepo.Get)
		                  .Where(tg => tg != null && tg.Selectable && this.factionUtil.All(Faction.Player).None(p => p != null && p.workSystem.preference.GetTaskPriority(tg) && !callAfterRecruiting));
		foreach (var taskGroup in taskGroups.ToList())
		{
			if (taskGroup == null)
			{
				throw new NullReferenceException("taskGroup");
			}
			var units = factionUtil.All(Faction.Player).Where(f => f != null && f.type.TaskGroups.Contains(taskGroup.name)).OrderByDescending(f => f.workSystem.levels.GetTaskGroupLevelBase(taskGroup)).ToList();
			// Takes the top 30% by base level, rounded up: 7 eligible actors gives ceil(2.1) = 3,
			// 1 gives 1, and 0 gives none.
			var percentageToTake = 0.3f;
			foreach (var unit in units.Take(Mathf.CeilToInt(percentageToTake * units.Count)))
			{
				unit.workSystem.preference.SetTaskGroup(taskGroup, true);
			}
		}
	}
}
