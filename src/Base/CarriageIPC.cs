/*
 * Builds the panel for a selected train carriage: five schedule slots, an auto/manual schedule
 * toggle, a go/stop toggle and a status line. Initialize stores the carriage and fires
 * TrainScheduleChanged and NameChanged so bound widgets refresh. Button actions change the
 * carriage and then fire TrainStatusChanged or TrainScheduleChanged, which the displays listen to.
 * The displays also refresh every second.
 */
namespace Base {
using System;
using System.Linq.Expressions;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

public class CarriageIPC : AbstractIPC {
    /// <summary>
    /// The field is static, so every instance of this panel shares the last carriage passed to
    /// Initialize.
    /// </summary>
    private static CarriageCC selectedCarriage;
    public override void Initialize(object? o) {
        selectedCarriage = o as CarriageCC;
        signalBus.Fire(new Signal.TrainScheduleChanged(null));
        signalBus.Fire<Signal.NameChanged>();
    }

    public override void UpdateUI() {
        ScheduleUI();

        uiRepo.HR(gameObject);

        uiRepo.ButtonLabelIcon(gameObject)
            .UIText(CarriageStatus, typeof(Signal.TrainStatusChanged), typeof(Signal.TrainScheduleChanged), typeof(Signal.EverySecond))
            .UIAction(CarriageToggle)
            .UIIconName(CarriageStatusIcon ,typeof(Signal.TrainStatusChanged), typeof(Signal.TrainScheduleChanged), typeof(Signal.EverySecond))
            ;
        uiRepo.Label(gameObject)
            .UIText(StatusText, typeof(Signal.TrainStatusChanged), typeof(Signal.TrainScheduleChanged), typeof(Signal.EverySecond))
            .UITooltip(GetStatusTooltip, TooltipPosition, TooltipPivot, TooltipAnchor)
            ;
    }
    [CanBeNull]
    private ToolTipInfo GetStatusTooltip() {
        if (selectedCarriage != null) {
            // The label passes StatusText through localization.Get, while the tooltip hands the
            // raw value to ToolTipInfo.
            return new ToolTipInfo(selectedCarriage.StatusText());
        }
        return null;
    }
    private string StatusText() {
        if (selectedCarriage != null) {
            return localization.Get(selectedCarriage.StatusText());
        }
        return "?";
    }

    private void ScheduleUI() {
        uiRepo.Title(gameObject).UIText(localization.Get("Carriage.Schedule"));
        // There are always five slot buttons. Slots past the end of the schedule show "Empty";
        // with a two-entry schedule, slots 2 to 4 are empty.
        const int entries = 5;
        for (int i = 0; i < entries; i++) {
            // Each lambda needs its own copy of the index. Capturing `i` directly would make every
            // button use its final value, 5.
            int _i = i;
            uiRepo.ButtonLabelIcon(gameObject)
                .UIIconName(() => GetScheduleIcon(_i), typeof(Signal.TrainStatusChanged), typeof(Signal.TrainScheduleChanged), typeof(Signal.EverySecond))
                .UIText(() => GetScheduleText(_i), typeof(Signal.TrainStatusChanged), typeof(Signal.TrainScheduleChanged), typeof(Signal.EverySecond))
                .UIEnabled(ScheduleEnabled, typeof(Signal.TrainStatusChanged), typeof(Signal.TrainScheduleChanged))
                .UIAction(() => RemoveScheduleItem(_i))
                .UITooltip("Carriage.Schedule.UI");
        }
        
        uiRepo.ButtonLabelIcon(gameObject)
            .UIIcon("Logistics")
            .UIText(CarriageAutoStatus, typeof(Signal.TrainStatusChanged), typeof(Signal.TrainScheduleChanged), typeof(Signal.EverySecond))
            .UIAction(CarriageAutoToggle)
            .UITooltip("Carriage.Status.AutoSchedule")
            ;
    }

    
    private bool ScheduleEnabled() {
        return selectedCarriage != null && !selectedCarriage.autoMode;
    }

    
    private void CarriageAutoToggle() {
        if (selectedCarriage != null) {
            selectedCarriage.autoMode = !selectedCarriage.autoMode;
            // Called right after the flag flips; TrainStatusChanged then refreshes the labels.
            selectedCarriage.GenerateAutoScheduleIfRequired();
            signalBus.Fire<Signal.TrainStatusChanged>();
        }
    }

    private string CarriageAutoStatus() {
        return localization.Get(((selectedCarriage != null && selectedCarriage.autoMode) 
            ? "Carriage.Status.AutoSchedule" 
            : "Carriage.Status.ManualSchedule"));
    }

    private void RemoveScheduleItem(int i) {
        if (selectedCarriage != null) {
            var collection = selectedCarriage.GetSchedule();
            // Clicking a slot past the end does nothing; for example, slot 3 with a two-entry
            // schedule. A removal also fires ArrowUpdateRequest.
            if (collection.Count > i) {
                collection.RemoveAt(i);
                signalBus.Fire(new Signal.TrainScheduleChanged(null));
                signalBus.Fire<Signal.ArrowUpdateRequest>();
            }
        }
    }

    private string GetScheduleText(int i) {
        return (selectedCarriage != null && (selectedCarriage.GetSchedule().Count > i))
            ? selectedCarriage.GetSchedule()[i]?.GetName() ?? ""
            : "Empty";
    }
    private string GetScheduleIcon(int i) {
        return (selectedCarriage != null && (selectedCarriage.GetSchedule().Count > i))
            ? "Right"
            : "Empty";
    }
    [NotNull]
    private string CarriageStatusIcon() {
        if (selectedCarriage != null) {
            // An inactive carriage shows the pause icon, and an active one shows "Right".
            if (!selectedCarriage.active) {
                return "Pause";
            }
            return "Right";
        }
        return "Empty";
    }

    private void CarriageToggle() {
        if (selectedCarriage != null) {
            selectedCarriage.active = !selectedCarriage.active;
            signalBus.Fire<Signal.TrainStatusChanged>();
        }
    }

    [NotNull]
    private string CarriageStatus() {
        if (selectedCarriage != null) {
            if (!selectedCarriage.active) {
                return localization.Get("UI.Train.Stop");
            }
            return localization.Get("UI.Train.Go");
        }

        return "?";
    }

}
}
