/*
 * Builds one row of the settler list for a single actor: it instantiates the SettlerLine prefab
 * under a given parent and fills the title area. It then adds happiness, tool, color-zone and
 * task-group icons to the row's IconPanel child. Each widget gets a lambda that reads the actor's
 * current state, plus the signal types it is tied to. Clicks call back into selection, color
 * restriction or task group toggling.
 */
using System;
using System.Linq;
using Cinemachine;
using Zenject;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Type = System.Type;


  [Bind(Bind.From.New, Bind.As.Single)]
	public class SettlerLineCreator
	{
		/// <summary>
		/// Optional; if this or cameraTarget is missing, clicking a settler's name does nothing.
		/// </summary>
		[InjectOptional]
		private SelectionController? selectionController;

		[InjectOptional]
		private CameraTarget? cameraTarget;

		[Inject, NotNull]
		private ObjectTypeRepo? objectTypeRepo;

		[Inject, NotNull]
		private SettlerUIFunctions? settlerUIFunctions;

		[Inject, NotNull]
		private TaskGroupRepo? taskGroupRepo;

		[Inject, NotNull]
		private UIRepo? uiRepo;

		[Inject, NotNull]
		private SettlerManagementScreen? settlerManagementScreen;

		[Inject, NotNull]
		private SignalBus? signalBus;

		[Inject, NotNull]
		private Localization? localization;

		/// <summary>
		/// Loaded once in Init; ColorZoneTexture returns it for active zones and iconClose for
		/// inactive ones.
		/// </summary>
		[NotNull]
		private Texture? iconCheck;

		[NotNull]
		private Texture? iconClose;

		[Inject]
		private void Init()
		{
			this.iconCheck = IconTextureBuffer.Get("Check").NN("IconCheck");
			this.iconClose = IconTextureBuffer.Get("Close").NN("IconClose");
		}
	

		//instantiate and assign to layout group
		public GameObject CreateLine([NotNull] Transform transform, [NotNull] ActorCC actor)
		{
			// The meta check matters because the title lambdas call Meta() for the name and icon.
			if (actor == null)
			{
				throw new Exception(nameof(actor) + " == null");
			}

			if (!actor.gameObject.HasMeta())
			{
				throw new Exception("actor has no meta");
			}

			var go = Object.Instantiate(Resources.Load<GameObject>("ui/SettlerLine"));
			if (go == null)
			{
				throw new ArgumentNullException(nameof(go));
			}

			// SetParent with false keeps the prefab's local layout values instead of preserving
			// its world position, which suits a layout group parent.
			go.RealTransform()?.SetParent(transform, false);

			SetupTitle(actor, go);

			// The prefab must contain an IconPanel child. The four icon groups are appended to it
			// in this order, which fixes their order as children.
			var IconPanel = go.RealTransform()?.Find("IconPanel")?.gameObject;
			if (IconPanel == null)
			{
				throw new ArgumentNullException(nameof(IconPanel));
			}

			AddIconForHappiness(actor, IconPanel);

			AddIconForTool(actor, IconPanel);

			AddIconsForColorZones(actor, IconPanel);

			AddIconsForTaskGroups(actor, IconPanel);

			return go;
		}

		private void SetupTitle(ActorCC i, [NotNull] GameObject go)
		{
			if (go == null)
			{
				throw new NullReferenceException(nameof(go));
			}

			// Portrait, name and highlight read the actor when evaluated; the highlight compares
			// the selected object with this actor's GameObject.
			go.RealTransform()?.Find("SettlerIcon")?.gameObject.Real()
				?.UIIconTex(() => i.Meta().Icon);

			go.UIText(() => i != null ? i.Meta().givenname : "?", typeof(Signal.NameChanged));

			go.UIHighlighted(() => selectionController != null && i != null && selectionController.SelectedObject == i.gameObject,
				typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection));

			// Clicking the name text's button selects the settler and makes the camera follow it.
			go.GetComponentInChildrenNotNull<TextMeshProUGUI>().gameObject
				.GetComponentNotNull<WelmeraButton>()
				.onClicked.AddListener(() => { SelectSettler(i); });

			if (go.transform == null)
			{
				throw new NullReferenceException(nameof(go.transform));
			}

			var idlego = (go.transform.Find("IdleIcon").NN("?")).gameObject;
			if (idlego == null)
			{
				throw new NullReferenceException(nameof(idlego));
			}

			idlego.UIIconTex(() => TaskIcon(i), typeof(Signal.EverySecond));
		}

		private void AddIconForHappiness([CanBeNull] ActorCC? actor, [NotNull] GameObject IconPanel)
		{
			uiRepo.LabelIcon(IconPanel)
				.UIIconName(() => GetStateIcon(actor), typeof(Signal.EveryFifthSecond))
				.UIColorImage(() => GetStateColor(actor), typeof(Signal.EveryFifthSecond))
				.UITooltip(() => new ToolTipInfo(localization.Get("##happiness"), actor == null ? "" : actor.stateCollection.ToString()));
		}

		/// <summary>
		/// Maps happiness Score to a tint with 1 as the neutral point: 1.4 gives green, 0.7 a red
		/// tint, exactly 1 a yellow tint, and a null actor white. GetStateIcon uses the same
		/// thresholds.
		/// </summary>
		private Color GetStateColor([CanBeNull] ActorCC? actor)
		{
			if (actor != null)
			{
				if (actor.stateCollection.Score > 1)
				{
					return new Color(0.38f, 0.6f, 0.38f);
				}
				
				if (actor.stateCollection.Score < 1)
				{
					return new Color(0.8f, 0.5f, 0.5f);
				}

				return new Color(0.6f, 0.6f, 0.36f);

			}
			
			return Color.white;
		}
	
		private string GetStateIcon([CanBeNull] ActorCC? actor)
		{
			if (actor != null)
			{
				if (actor.stateCollection.Score > 1)
				{
					return "Happy";
				}
				
				if (actor.stateCollection.Score < 1)
				{
					return "Unhappy";
				}

				return "Neutral";

			}

			return "Neutral";
		}
	
		/// <summary>
		/// Shows the current task's group icon. No task, no task type, or a group icon the buffer
		/// can't supply all fall back to idle.
		/// </summary>
		[CanBeNull]
		private Texture? TaskIcon(ActorCC actor)
		{
			if (actor == null)
			{
				return IconTextureBuffer.Get("empty");
			}

			var workType = actor.workSystem.task;

			if (workType != null && workType.tasktype != null)
			{
				return
					IconTextureBuffer.Get(workType.tasktype.taskGroup.Icon) ??
					IconTextureBuffer.Get("idle");
			}

			return IconTextureBuffer.Get("idle");
		}

		private void SelectSettler([CanBeNull] ActorCC? actor)
		{
			if (actor == null || selectionController == null || cameraTarget == null)
			{
				return;
			}

			selectionController.SelectObject(actor.gameObject);
			cameraTarget.Follow(actor.gameObject);
		}

		/// <summary>
		/// One button per task group that uses tools. Icon, tint and tooltip each query ToolForJob
		/// for that group, so a held tool shows its icon on white. With no tool, the tint is
		/// ColorNormal and the tooltip is null.
		/// </summary>
		private void AddIconForTool([NotNull] ActorCC i, [NotNull] GameObject IconPanel)
		{
			foreach (var taskGroup in taskGroupRepo.TaskGroupsWithTools)
			{
				uiRepo.ButtonIcon(IconPanel)
					.UIIconTex(() => GetToolIcon(i, taskGroup.name),
						typeof(Signal.ToolChanged), typeof(Signal.TaskPriorityChanged))
					.UIColorImage(() => i.workSystem.skillEvaluator.ToolForJob(taskGroup.name) != null ? Color.white : uiRepo.ColorNormal,
						typeof(Signal.ToolChanged), typeof(Signal.TaskPriorityChanged))
					.UITooltip(() =>
					{
						var tool = i.workSystem.skillEvaluator.ToolForJob(taskGroup.name);
						return tool == null ? null : new ToolTipInfo(tool.objectType);
					})
					.UIDisableBackground()
					.UIDisableHighlight();
			}
		}

		/// <summary>
		/// A held tool with a known object type wins. Otherwise Close marks a tool the settler
		/// wants but lacks, and anything else gets the empty icon.
		/// </summary>
		[CanBeNull]
		private Texture2D? GetToolIcon([CanBeNull] ActorCC? actor, [NotNull] string taskGroup)
		{
			if (actor == null)
			{
				return IconTextureBuffer.Get("empty");
			}

			var aws = actor.workSystem;
			if (aws == null) throw new ArgumentNullException(nameof(aws));
			var skillEvaluator = aws.skillEvaluator;
			
			var tool = skillEvaluator.ToolForJob(taskGroup);

			if (tool != null)
			{
				var objectType = tool.GetObjectType();
				if (objectType != null)
				{
					return objectType.GetIcon();
				}
			}
			
			if (aws.preference.WantsToHaveTool(taskGroup))
			{
				return IconTextureBuffer.Get("Close");
			}
			
			return IconTextureBuffer.Get("Empty");
		}

		/// <summary>
		/// Five zones, indices 0 to 4; clicking toggles that zone in the actor's color restriction.
		/// </summary>
		private void AddIconsForColorZones([NotNull] ActorCC a, [NotNull] GameObject IconPanel)
		{
			//color zones
			for (int c = 0; c < 5; c++)
			{
				// The copy is required because a for-loop variable is shared by all iterations, so
				// without it every lambda would read the final value 5.
				int _i = c;
				uiRepo.ButtonIcon(IconPanel)
					.UIIconTex(() => ColorZoneTexture(a, _i), typeof(Signal.SettlerColorAssignmentChanged))
					.UIActive(() => ColorZoneActive(a, _i), typeof(Signal.SettlerColorAssignmentChanged))
					.UIAction(() => { a.colorRestriction.Toggle(_i); });
			}
		}

		[CanBeNull]
		private Texture ColorZoneTexture([CanBeNull] ActorCC? actor, int _i)
		{
			if (actor == null)
			{
				return IconTextureBuffer.Get("empty");
			}

			if (!actor.colorRestriction.ColorIsActive(_i))
			{
				return iconClose;
			}

			return iconCheck;
		}

		private bool ColorZoneActive([CanBeNull] ActorCC? actor, int _i) =>
			actor != null && actor.colorRestriction.ColorIsActive(_i);

		/// <summary>
		/// Builds an icon name from the floored base level, plus p for an active high-priority
		/// group. Level 2.7, active and high priority, gives level2p; otherwise it gives level2. A
		/// null actor or an impossible group gives empty.
		/// </summary>
		[NotNull]
		private string TaskGroupIcon([CanBeNull] ActorCC? actor, [NotNull] TaskGroupInfo tg)
		{
			if (actor == null || !settlerUIFunctions.TaskGroupPossible(actor, tg))
			{
				return "empty";
			}

			var taskGroupHighPriority =
				settlerUIFunctions.TaskGroupActive(actor, tg) && settlerUIFunctions.TaskGroupHighPriority(actor, tg)
					? "p"
					: "";

			return "level" + Mathf.FloorToInt(actor.workSystem.levels.GetTaskGroupLevelBaseUnprocessed(tg)) +
			       taskGroupHighPriority;
		}

		private void AddIconsForTaskGroups(ActorCC i, [NotNull] GameObject IconPanel)
		{
			if (IconPanel == null) throw new ArgumentNullException(nameof(IconPanel));
			
			// Only non-null selectable groups get a button, in priority order. Every part
			// refreshes on TaskPriorityChanged, and groups the actor can't do are disabled.
			foreach (var tg in taskGroupRepo.TaskGroupsByPriority.Where(t => t != null && t.Selectable))
			{
				uiRepo
					.ButtonIcon(IconPanel)
					.UIAction(() => { settlerUIFunctions.TaskGroupToggle(i, tg); })
					.UIIconName(() => TaskGroupIcon(i, tg), typeof(Signal.TaskPriorityChanged))
					.UIActive(() => settlerUIFunctions.TaskGroupActive(i, tg), typeof(Signal.TaskPriorityChanged))
					.UIHighlighted(() => settlerUIFunctions.TaskGroupActive(i, tg), typeof(Signal.TaskPriorityChanged))
					.UIEnabled(() => settlerUIFunctions.TaskGroupPossible(i, tg), typeof(Signal.TaskPriorityChanged));
			}
		}
	}
