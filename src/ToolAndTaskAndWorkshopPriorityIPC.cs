/*
 * Shows a grid of buttons for the selectable task groups, in the repo's priority order, for the
 * actor passed to Initialize, which is kept in a public static field. Each button toggles its
 * group through SettlerUIFunctions, and its visibility, highlight, enabled state and text are
 * bound to TaskPriorityChanged, which Initialize fires along with ToolChanged.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class ToolAndTaskAndWorkshopPriorityIPC : AbstractIPC
{
    /// <summary>
    /// Static, so every instance of this panel and any other code reading it share the same
    /// selected actor; null when Initialize got something other than an ActorCC.
    /// </summary>
    [CanBeNull] public static ActorCC selectedActor;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private SettlerUIFunctions settlerUIFunctions;
    [Inject] [NotNull] private TaskGroupRepo taskGroupRepo;

    public override void Initialize(object o)
    {
        selectedActor = o as ActorCC;
        signalBus.Fire(new Signal.TaskPriorityChanged());
        signalBus.Fire(new Signal.ToolChanged());
    }
    
    private bool TaskGroupActive([NotNull] TaskGroupInfo tg)
    {
        return selectedActor != null && settlerUIFunctions.TaskGroupActive(selectedActor, tg);
    }

    /// <summary>
    /// TaskGroupLevel, TaskGroupToggle and TaskGroupPossible pass selectedActor on as it is, null
    /// included, unlike TaskGroupActive and TaskGroupTooltip.
    /// </summary>
    private string TaskGroupLevel([NotNull] TaskGroupInfo tg)
    {
        return settlerUIFunctions.TaskGroupLevel(selectedActor, tg);
    }

    [CanBeNull]
    private ToolTipInfo TaskGroupTooltip([NotNull] TaskGroupInfo tg)
    {
        if (selectedActor != null)
        {
            return settlerUIFunctions.TaskGroupTooltip(selectedActor, tg);
        }

        return null;
    }

    private void TaskGroupToggle([NotNull] TaskGroupInfo tg)
    {
        settlerUIFunctions.TaskGroupToggle(selectedActor, tg);
    }
    
    private bool TaskGroupPossible([NotNull] TaskGroupInfo tg)
    {
        return settlerUIFunctions.TaskGroupPossible(selectedActor, tg);
    }
    
    public override void UpdateUI()
    {
        PanelTasks();
    }
    
    private void PanelTasks()
    {
        uiRepo.Label(gameObject).UIText(localization.Get("TaskGroup._Name") + ":");
        var taskCont = uiRepo.IconGridContainer(gameObject, 1, 6);
        // The property pattern admits only non-null groups whose Selectable is true.
        foreach (var tg in taskGroupRepo.TaskGroupsByPriority.Where(t => t is { Selectable: true }))
        {
            if (tg == null) continue;
            uiRepo.ButtonIcon(taskCont).UIIcon(tg.Icon)
                .UIAction(() => TaskGroupToggle(tg))
                .UIActive(() => TaskGroupActive(tg), typeof(Signal.TaskPriorityChanged))
                .UIHighlighted(() => TaskGroupActive(tg), typeof(Signal.TaskPriorityChanged))
                .UIEnabled(() => TaskGroupPossible(tg), typeof(Signal.TaskPriorityChanged))
                .UIText(() => TaskGroupLevel(tg), typeof(Signal.TaskPriorityChanged))
                .UITooltip(() => TaskGroupTooltip(tg), TooltipPosition, TooltipPivot, TooltipAnchor);
        }

    }
}
