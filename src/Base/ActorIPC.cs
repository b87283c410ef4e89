/*
 * Builds the info-panel section for a selected actor: a grid of need icons followed by a mood
 * icon, then a label for the current task. Initialize stores the selection and fires two signals
 * so widgets bound to them re-read the new actor. UpdateUI only wires widgets to getter delegates,
 * and each widget re-runs its getter whenever one of its listed signals fires. Every getter checks
 * for a null selection and returns a placeholder ("?", "", white or null) instead of throwing.
 */
namespace Base {
using System;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Assertions;
using JetBrains.Annotations;
using Zenject;
using Object = UnityEngine.Object;

public class ActorIPC : AbstractIPC {
    [Inject, NotNull]
    private SettlerUIFunctions settlerUIFunctions;
    [Inject, NotNull]
    private NeedRepo needRepo;
    private ActorCC selectedActor;

    public override void Initialize(object? o) {
        // The `as` cast gives null when the object is not an ActorCC, and every getter below
        // handles that case.
        selectedActor = o as ActorCC;
        // These signals fire after the field is set, so widgets subscribed to them read the new
        // actor rather than the previous one.
        signalBus.Fire<Signal.TaskPriorityChanged>();
        signalBus.Fire<Signal.SettlerColorAssignmentChanged>();
    }
    public override void UpdateUI() {
        PanelNeeds();
        
        // "Doing: ?" text
        var go = uiRepo.Label(gameObject);
        // The task text is re-read on a new selection and again once per second.
        go.UIText(GetTaskDesc, typeof(Signal.InfoPanelNewSelection), typeof(Signal.EverySecond))
            .UIOverrideHeight(40)
            .UITextEnableWrapping()
            ;
    }
    [CanBeNull]
    private ToolTipInfo StateTooltip() {
        if (selectedActor != null) {
            return new ToolTipInfo(
                localization.Get("##happiness"),
                // ReSharper disable once RedundantCast
                ((object)selectedActor.stateCollection).ToString());
        }
        return null;
    }
    private string StateIcon() {
        if (selectedActor != null) {
            // Score bands: above 1 gives "Happy", below 1 gives "Unhappy", exactly 1 gives
            // "Neutral"; for example, 1.2 gives "Happy".
            if (selectedActor.stateCollection.Score > 1) {
                return "Happy";
            }
            if (selectedActor.stateCollection.Score < 1) {
                return "Unhappy";
            }
            return "Neutral";
        }
        return "?";
    }
    private Color StateColor() {
        if (selectedActor != null) {
            // Uses the same score bands as StateIcon, so the tint always matches the icon.
            if (selectedActor.stateCollection.Score > 1) {
                return new Color(0.38f, 0.60f, 0.38f);
            }
            if (selectedActor.stateCollection.Score < 1) {
                return new Color(0.80f, 0.50f, 0.50f);
            }

            return new Color(0.6f, 0.6f, 0.36f);
        }

        return Color.white;
    }
    [NotNull]
    private string NeedFulfillment([NotNull] NeedType nt) {
        if (nt == null) {
            throw new ArgumentNullException(nameof(nt));
        }

        if (selectedActor != null) {
            // An empty string leaves the icon without a number when this actor lacks the need.
            if (!selectedActor.needCollection.HasNeed(nt.name)) {
                return "";
            }
            // Fulfillment is rounded to a whole number, so 72.6 is shown as "73".
            return Mathf.RoundToInt(selectedActor.needCollection.Get(nt.name).fulfillment).ToString();
        }

        return "";
    }
    private ToolTipInfo NeedTooltip([NotNull] NeedType nt) {
        return settlerUIFunctions.NeedTooltip(selectedActor, nt);
    }
    private Color NeedColor([NotNull] NeedType nt) {
        return settlerUIFunctions.NeedColor(selectedActor, nt);
    }
    [NotNull]
    private string GetTaskDesc() {
        if (selectedActor == null) {
            return "?";
        }
        Actions.Task task = selectedActor.workSystem.task;
        // A missing task or task type counts as idle. Otherwise the key is built as "Task.<type
        // name>.Text" and filled with the task's two text values.
        if (task?.tasktype != null) {
            return localization.Get("Task." + task.tasktype.name + ".Text", task.text1, task.text2);
        }
        
        return localization.Get("Task.Idle.Text");
    }

    private void PanelNeeds() {
        GameObject grid = uiRepo.IconGridContainer(gameObject, 1, 6);
        
        // One icon is added per need in the repo. Each lambda captures that iteration's own `nt`,
        // so each icon reports its own need.
        foreach (NeedType nt in needRepo.Needs) {
            uiRepo.LabelIcon(grid).UIIcon(nt.icon)
                .UIText(() => NeedFulfillment(nt), 
                    typeof(Signal.EveryFifthSecond),
                    typeof(Signal.InfoPanelNewSelection))
                .UITooltip(() => NeedTooltip(nt), TooltipPosition, TooltipPivot, TooltipAnchor)
                .UIColorImage(() => NeedColor(nt),
                    typeof(Signal.EveryFifthSecond),
                    typeof(Signal.InfoPanelNewSelection))
                ;
        }
        // The mood icon is added last, in the same grid as the need icons.
        uiRepo.LabelIcon(grid)
            .UIIconName(StateIcon,
                typeof(Signal.InfoPanelNewSelection),
                typeof(Signal.EveryFifthSecond))
            .UITooltip(StateTooltip)
            .UIColorImage(StateColor,
                typeof(Signal.EveryFifthSecond),
                typeof(Signal.InfoPanelNewSelection))
            .UIIconSize(35)
            ;
    }
}
}
