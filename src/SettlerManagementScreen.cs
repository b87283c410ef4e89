/*
 * Modal panel listing the player's colonists, one row each, filtered by the types switched on in
 * the filter bar. Rows are ordered by a replaceable sort key that defaults to the given name. An
 * EverySecond subscription recomputes the list and, while the panel is active, rebuilds the rows.
 * Row GameObjects are kept per actor in buffer and are only hidden, reordered or added. Header and
 * filter buttons are built once, on the first CreateUI call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using JetBrains.Annotations;
using UnityEngine;


	[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single)]
	public class SettlerManagementScreen : ModalPanel, IInitializable, IDisposable
	{
		/// <summary>
		/// Types whose actors are listed. It stays empty until CreateUI builds the filters, so a
		/// list computed before that has no colonists.
		/// </summary>
		[NotNull] private List<ObjectType> activeTypes = new List<ObjectType>();
		/// <summary>
		/// One row per actor seen so far; rows of actors that leave the list are deactivated, not
		/// removed.
		/// </summary>
		[NotNull] private Dictionary<ActorCC, GameObject> buffer = new Dictionary<ActorCC, GameObject>();

		[Inject, NotNull] private SettlerLineCreator? lineCreator;
		[Inject, NotNull] private SettlerHeadCreator? headCreator;
		[Inject, NotNull] private FactionUtil? factionUtil;
		[Inject, NotNull] private ObjectTypeRepo? objectTypeRepo;
		[Inject, NotNull] private AssistedModeDaemon? assistedModeDaemon;
		[InjectOptional, CanBeNull] private WorldController? worldController;
		
		public GameObject? HeadPanel;
		public GameObject? SettlerPanel;
		public GameObject? FilterPanel;

		private bool filtersCreated;
		[NotNull]
		public Func<ActorCC, object?> sortFunction = GetName;

		[CanBeNull] private List<ActorCC>? sortedColonists;

		public override string ButtonID { get; } = "SettlerMenu";

		[CanBeNull]
		private static object? GetName([CanBeNull] ActorCC? a)
		{
			var actor = a.Real();
			if (actor == null)
			{
				return null;
			}
			return actor.Meta().givenname;
		}

		public void SetSortFunction([NotNull] Func<ActorCC, object?> newSortFunction)
		{
			if (newSortFunction == null)
			{
				throw new ArgumentNullException(nameof(newSortFunction));
			}
			
			sortFunction = newSortFunction;
			UpdateColonistListAndClear();
		}

		private void UpdateColonistList()
		{
			sortedColonists = factionUtil
				.All(Faction.Player)
				.NotNull()
				.Where(a =>
				{
					return a != null && a.gameObject != null && a.gameObject.HasMeta() &&
					       activeTypes.Contains(a.gameObject.GetObjectType());
				})
				.OrderBy(sortFunction)
				.ToList();
		}

		/// <summary>
		/// Refreshes only while the panel is shown. Rows are rebuilt when there is no world
		/// controller or the world reports IsFinished.
		/// </summary>
		private void UpdateColonistListAndClear()
		{
			if (isActiveAndEnabled)
			{
				UpdateColonistList();
				if (!worldController || worldController!.IsFinished)
				{
					CreateUI();
				}
			}
		}

		[NotNull]
		private List<ActorCC> GetSortedColonists()
		{
			if (sortedColonists == null)
			{
				UpdateColonistList();
			}

			if (sortedColonists == null)
			{
				throw new NullReferenceException(nameof(sortedColonists));
			}
			
			return sortedColonists;
		}

		private bool headCreated;

		public void CreateUI()
		{
			if (!headCreated)
			{
				headCreator.CreateLine(HeadPanel.RealTransform().NN("?"), this);
				headCreated = true;
			}

			int index = 0;
			
			//disable missing
			foreach (var b in buffer)
			{
				if (!GetSortedColonists().Contains(b.Key) && b.Value != null)
					b.Value.SetActive(false);
			}

			//create missing, update positions
			foreach (var actor in GetSortedColonists())
			{
				if (actor == null)
				{
					throw new NullReferenceException(nameof(actor));
				}
				if (buffer.ContainsKey(actor))
				{
					var go = buffer[actor].NN("line");
					go.SetActive(true);
					// Reused rows get their sorted position; index counts every listed actor,
					// including ones whose row is created in this pass.
					if (go.transform != null) go.transform.SetSiblingIndex(index);
				}
				else
				{
					var tempgo = lineCreator.CreateLine(SettlerPanel.RealTransform().NN("?"), actor);
					buffer.Add(actor, tempgo);
				}
				index++;
			}

			if (!filtersCreated)
			{
				// Filters cover player actors and domestic animals, ordered plain (0), animals
				// (1), robots (2), robot animals (3), then by localized name. Only plain colonist
				// types start active.
				foreach (var actorType in objectTypeRepo.All.Where(t =>
					t.actorInfo != null && (t.baseInfo.Faction == Faction.Player || t.domesticAnimalInfo != null))
					.OrderBy(t => (t.domesticAnimalInfo == null ? 0 : 1) + (t.robotInfo == null ? 0 : 2))
					.ThenBy(t => t.localizedName))
				{
					if (actorType == null)
					{
						throw new NullReferenceException(nameof(actorType));
					}
					if (actorType.robotInfo == null && actorType.domesticAnimalInfo == null)
					{
						activeTypes.Add(actorType);
					}

					if (FilterPanel == null)
					{
						throw new NullReferenceException(nameof(FilterPanel));
					}
					uiRepo.ButtonIcon(FilterPanel)
						.UIAction(() => { ToggleType(actorType); })
						.UIIcon(actorType.GetIcon())
						.UIHighlighted(() => activeTypes.Contains(actorType), typeof(Signal.ColonistManagementScreenFilterChanged));
				}

				filtersCreated = true;
			}
		}

		public void ResetTasks()
		{
			foreach (var a in GetSortedColonists())
			{
				// Keys are copied with ToArray so the dictionary isn't enumerated while
				// SetTaskGroup works on it. A single TaskPriorityChanged after the loop refreshes
				// all task group buttons.
				var toDelete = a.workSystem.preference.taskgrouppriority.Keys
					.Where(tg => tg.Selectable).ToArray();
				foreach (var tg in toDelete)
				{
					a.workSystem.preference.SetTaskGroup(tg, false);
				}
			}

			signalBus.Fire<Signal.TaskPriorityChanged>();
		}

		public void AssignAutomatically()
		{
			assistedModeDaemon.ForceCheckDirect();
		}

		private void ToggleType([NotNull] ObjectType type)
		{
			activeTypes.Toggle(type);
			UpdateColonistListAndClear();
			// The signal makes the filter button highlights follow the new activeTypes.
			signalBus.Fire<Signal.ColonistManagementScreenFilterChanged>();
		}

		/// <summary>
		/// The EverySecond subscription added here is removed in Dispose.
		/// </summary>
		[Inject]
		public new void Initialize()
		{
			signalBus.Subscribe<Signal.EverySecond>(UpdateColonistListAndClear);
			if (gameObject.GetComponent<RectTransform>() == null)
			{
				throw new NullReferenceException("t");
			}
		}


		public void Dispose()
		{
			signalBus.TryUnsubscribe<Signal.EverySecond>(UpdateColonistListAndClear);
		}

	}
