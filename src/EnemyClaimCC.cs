/*
 * Enemy camp claim that is defeated once none of its listed enemies are alive. CheckEnemiesAlive
 * runs on every ActorDied signal and through the every-second manager. Outside the MainMenu scene,
 * an empty ValidEnemiesToDefeat leads to ExecuteFlagDefeat. That runs once: it starts
 * deconstruction, recruits friendliesToFree, posts messages and state signals and drops the
 * selection. Actor lists are saved as strings and rebuilt in OnDelayedDeserialize. Reveal clears
 * fog over ClaimRange once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using Zenject;

[Serializable]
public class EnemyClaimCC : ClaimCC, IDisposable
{
	[NotNull] private Localization localization;
	[NotNull] private FactionUtil factionUtil;
	[NotNull] private RecruitmentService recruitmentService;
	[NotNull] private ActorDirectController actorDirectController;
	[InjectOptional,CanBeNull] private FogOfWarController fogOfWarController;
	[CanBeNull] private SelectionController selectionController;

	[NonSerialized,NotNull]
	public List<ActorCC> enemiesToDefeat = new List<ActorCC>();
	
	[NonSerialized,NotNull]
	public List<ActorCC> friendliesToFree = new List<ActorCC>();

	/// <summary>
	/// Makes Reveal act only the first time.
	/// </summary>
	private bool revealed;

	public bool rallyFlagReached;
	
	/// <summary>
	/// Guards against a second defeat, since both the death signal and the timer keep calling the
	/// check.
	/// </summary>
	private bool executed;

	[SerializeField] private List<string> _enemiesToDefeat;
	[SerializeField] private List<string> _friendliesToFree;

	public override void InjectFrom(InjectionFastPath injectionFastPath)
	{
		base.InjectFrom(injectionFastPath);
		localization = injectionFastPath.localization;
		factionUtil = injectionFastPath.factionUtil;
		selectionController = injectionFastPath.selectionController;
		actorDirectController = injectionFastPath.actorDirectController;
		recruitmentService = injectionFastPath.recruitmentService;
		fogOfWarController = injectionFastPath.fogOfWarController;
		signalBus.Subscribe<Signal.ActorDied>(CheckEnemiesAlive);
		injectionFastPath.everySecondManager.Register(CheckEnemiesAlive, gameObject, nameof(CheckEnemiesAlive));
	}

	[NotNull]
	public IEnumerable<ActorCC> ValidEnemiesToDefeat => enemiesToDefeat.Where(e => e != null && !e.dead);

	[NotNull]
	public IEnumerable<ActorCC> AvailableColonistFighters => factionUtil.All(Faction.Player).Where(a => a != null && a.workSystem.preference.IsFighter);

	/// <summary>
	/// Sums AttackDamage; an empty set gives 0.
	/// </summary>
	public float DamageEnemies => ValidEnemiesToDefeat.Where(e => e != null).Sum(e => e.AttackDamage());

	public float DamageColonists => AvailableColonistFighters.Where(e => e != null).Sum(e => e.AttackDamage());

	// For non- dependency injected actors.
	public void InitLists([NotNull] List<ActorCC> __enemiesToDefeat, [NotNull] List<ActorCC> __friendliesToFree)
	{
		// Both lists are replaced by the caller's instances, so later changes the caller makes to
		// them are seen here.
		if (__enemiesToDefeat == null)
			throw new ArgumentNullException(nameof(__enemiesToDefeat));

		enemiesToDefeat = __enemiesToDefeat;
		friendliesToFree = __friendliesToFree;
	}
	
	private void CheckEnemiesAlive()
	{
		if (this != null)
		{
			if (SceneManager.GetActiveScene().name != "MainMenu" && !ValidEnemiesToDefeat.Any())
			{
				ExecuteFlagDefeat();
			}
		}
	}

	private void ExecuteFlagDefeat()
	{
		if (this == null)
			throw new NullReferenceException("this");
		
		// Exits before the gameObject check and any side effects once defeat has run.
		if (executed) return;
		if (gameObject == null)
			throw new NullReferenceException(nameof(gameObject));
		
		executed = true;
		
		BeginDeconstruction();

		if (friendliesToFree.Any())
		{
			recruitmentService.Recruit(friendliesToFree, gameObject);
		}

		// Cleared after recruiting, so a later save stores no friendlies.
		friendliesToFree.Clear();
		signalBus.Fire(new Signal.EventHappened(localization.Get("Message.EnemyCampDestroyed"), icon:"Fight", go:gameObject, place:TileManager.Get(this), jingle:MessageInfo.EJingle.Positive, autodestroy:false));
		signalBus.Fire(new Signal.VictoryEvent("Fight", localization.Get("Message.EnemyCampDestroyed"), true));
		// A defeated camp that is still selected is deselected.
		if (selectionController != null && selectionController.SelectedObject == gameObject)
		{
			selectionController.SelectObject(null);
		}
		
		signalBus.Fire<Signal.EnemyClaimStateChanged>();
		signalBus.Fire<Signal.CombatStateChanged>();
	}

	public void Reveal()
	{
		if (!revealed)
		{
			revealed = true;
			if (fogOfWarController != null)
			{
				fogOfWarController.Reveal(gameObject, type.ClaimRange);
			}
		}
	}

	public void Dispose()
	{
		signalBus.TryUnsubscribe<Signal.ActorDied>(CheckEnemiesAlive);
	}

	#region Serialization
	public override void OnBeforeSerialize()
	{
		base.OnBeforeSerialize();

		// Only living enemies are written, so dead ones are gone after loading.
		SerializationUtil.MonoBehaviourListToString(ValidEnemiesToDefeat.NotNull(), ref _enemiesToDefeat);
		SerializationUtil.MonoBehaviourListToString(friendliesToFree.NotNull(), ref _friendliesToFree);
	}

	public override void OnDelayedDeserialize()
	{
		SerializationUtil.StringToMonoBehaviourList(_enemiesToDefeat, enemiesToDefeat);
		SerializationUtil.StringToMonoBehaviourList(_friendliesToFree, friendliesToFree);
		// Restored friendlies are set idle.
		foreach (var friendly in friendliesToFree)
		{
			actorDirectController.SetIdle(friendly, true);
		}
	}
	#endregion
}
