/*
 * Builds objective groups from map info records and attaches each objective to its group by group
 * ID. On a once-per-second tick, it starts the first inactive group whose wait conditions are met.
 * Starting a group records a message time, unlocks its buttons, fires a start signal and asks the
 * optional tracker to build its UI. The tick is registered only when a world controller is
 * injected, so without one groups are created but never started automatically. Winning requires
 * every non-bonus group to be complete or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Objectives;
using UnityEngine;
using UnityEngine.Analytics;
using Zenject;
using Debug = UnityEngine.Debug;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class ObjectiveWatchdog
{
	[Inject] [NotNull] private MapInfo mapInfo;
	[Inject] [NotNull] private ObjectiveFactory objectiveFactory;
	[Inject] [NotNull] private SignalBus signalBus;
	[Inject] [NotNull] private DiContainer diContainer;
	[Inject(Optional = true)] [CanBeNull] WelmeraButtonLockerHighlighter lockerHighlighter;
	[Inject(Optional = true)] [CanBeNull] private WorldController worldController;
	[Inject(Optional = true)] [CanBeNull] WinLossTracker ui;

	[NotNull] public readonly List<ObjectiveGroup> objectiveGroups = new List<ObjectiveGroup>();
	[NotNull] public readonly List<string> UnlockedButtons = new List<string>();

	/// <summary>
	/// Seconds that must pass after the last StartDelay call before another group may start.
	/// </summary>
	private const int MinimumTimeBetweenObjectives = 3;
	private float lastmessage;
	private float startTime;

	[Inject]
	private void Init([NotNull] EverySecondManager everySecondManager)
	{
		if (worldController != null) everySecondManager.Register(CheckForStartableObjectiveGroup, null, "CheckForStartableObjectiveGroup");
	}

	/// <summary>
	///     Delay an objective after showing the message in the UI to give the player a chance to read it.
	/// </summary>
	public void StartDelay()
	{
		lastmessage = Time.time;
	}

	public void CreateObjectivesForMap()
	{
		CreateObjectivesForInfoCollection(mapInfo);
	}

	public void CreateObjectivesForInfoCollection([NotNull] InfoCollection infoCollection)
	{
		var ogis = infoCollection.CIs<ObjectiveGroupInfo>();
		var ois = infoCollection.CIs<ObjectiveInfo>();
		startTime = Time.time;
		TrackTutorialStart(ogis);
		InstantiateGroupsAndObjectives(ogis, ois, true);
	}

	private void TrackTutorialStart([NotNull] IEnumerable<ObjectiveGroupInfo> objectiveGroupInfos)
	{
		// Picks the lowest tutorial number other than -1, so numbers {-1, 4, 2} give 2; with none
		// left, FirstOrDefault yields 0 and no event is sent.
		var startingTutorialNum = objectiveGroupInfos.Where(e => e != null).Select(i => i.TutorialNum).Where(i => i != -1).OrderBy(i => i).FirstOrDefault();
		if (startingTutorialNum != 0) AnalyticsEvent.TutorialStart(startingTutorialNum.ToString());
	}

	public void InstantiateGroupsAndObjectives([NotNull] IEnumerable<ObjectiveGroupInfo> objectiveGroupInfos, [NotNull] IEnumerable<ObjectiveInfo> objectiveInfos, bool createIfMissing)
	{
		if (objectiveGroupInfos == null) throw new ArgumentNullException(nameof(objectiveGroupInfos));
		if (objectiveInfos == null) throw new ArgumentNullException(nameof(objectiveInfos));
		// Any existing groups are replaced, not appended to.
		objectiveGroups.Clear();
		objectiveGroups.AddRange(objectiveGroupInfos.Where(e => e != null).Select(ogi => new ObjectiveGroup(ogi)));
		// Generators run only for worlds not loaded from file and only when createIfMissing is
		// true; generated objectives are added before those built from info records.
		foreach (var og in objectiveGroups)
			if (og != null && !string.IsNullOrEmpty(og.info.ObjectiveGenerator) && worldController != null && !worldController.loadedFromFile && createIfMissing)
			{
				var type = Type.GetType(og.info.ObjectiveGenerator);
				var gen = diContainer.Instantiate(type) as AbstractObjectiveGenerator;
				Debug.Log($"worldController.loadedFromFile = {worldController.loadedFromFile}");
				// Throws when the instantiated type is not an AbstractObjectiveGenerator.
				if (gen == null) throw new NullReferenceException(nameof(gen));
				og.objectives.AddRange(gen.Generate(og.info.GroupID));
			}

		// Null results from the factory are dropped; objectives with an unknown group ID are
		// logged and skipped, and with duplicate IDs only the first matching group receives the
		// objective.
		foreach (var o in objectiveInfos.Select(objectiveFactory.Create).NotNull())
		{
			var groups = objectiveGroups.Where(g => g != null && g.info.GroupID == o.info.GroupID);
			if (!groups.Any())
			{
				Debug.LogError("No group with id " + o.info.GroupID + ", skipping objective " + o.info.Type + ".");
				continue;
			}
			if (groups.Count() > 1) Debug.LogWarning("Multiple groups with id " + o.info.GroupID + ".");
			objectiveGroups.Where(g => g != null && g.info.GroupID == o.info.GroupID).FirstOrDefault()?.objectives.Add(o);
		}
	}

	private void CheckForStartableObjectiveGroup()
	{
		// At most one group starts per tick, and starting resets the delay, so the next group can
		// start three seconds later at the earliest.
		var og = objectiveGroups.
			Where(ObjectiveGroup.IsNotActive).
			Where(CanStart).
			FirstOrDefault();
		if (og != null) StartObjectiveGroup(og);
	}

	void StartObjectiveGroup([NotNull] ObjectiveGroup og)
	{
		StartDelay();
		UnlockButtonsForObjectiveGroup(og);
		signalBus.Fire<Signal.StartObjectiveGroup>();
		og.active = true;
		if (ui != null) ui.CreateUIForObjectiveGroup(og);
	}

	private bool CanStart([NotNull] ObjectiveGroup og)
	{
		if (!string.IsNullOrEmpty(og.info.WaitFor))
		{
			// SingleOrDefault throws if two groups share the awaited ID; a WaitFor that names no
			// group does not block.
			var otherObjectiveGroup = objectiveGroups.SingleOrDefault(g => g != null && g.info.GroupID == og.info.WaitFor);
			if (otherObjectiveGroup != null && !otherObjectiveGroup.complete) return false;
		}

		// WaitForSeconds counts from the startTime set at creation, so 10 blocks starting until
		// ten seconds have passed; zero disables the check.
		if (og.info.WaitForSeconds != 0 && Time.time - startTime < og.info.WaitForSeconds) return false;
		if (Time.time < lastmessage + MinimumTimeBetweenObjectives) return false;
		return true;
	}

	void UnlockButtonsForObjectiveGroup([NotNull] ObjectiveGroup og)
	{
		if (og.info == null) throw new NullReferenceException(nameof(og.info));
		if (og.info.UnlockButtons != null && lockerHighlighter != null)
		{
			// Buttons are recorded here only when a highlighter exists.
			UnlockedButtons.AddRange(og.info.UnlockButtons);
			foreach (var button in og.info.UnlockButtons)
			{
				lockerHighlighter.SetButtonEnabled(button, true);
			}
		}
	}

	public bool IsWon()
	{
		// A map with no groups counts as won; bonus groups are not required.
		if (objectiveGroups.Any()) return objectiveGroups.All(og => og != null && (og.complete || og.info.Bonus));
		return true;
	}

	public void OnGroupDone([NotNull] ObjectiveGroup objectiveGroup)
	{
		// A removed group is no longer checked by IsWon, so once every group is removed IsWon
		// returns true.
		objectiveGroups.Remove(objectiveGroup);
	}

	public void Clear()
	{
		objectiveGroups.Clear();
	}
}
