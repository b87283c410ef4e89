/*
 * Panel for a selected train, reached through its locomotive or any wagon: a start/stop button, a
 * warning line, five schedule slots and a destroy button. The train is kept in a static field, so
 * all instances share it; Initialize replaces it and fires TrainStatusChanged, NameChanged and
 * TrainScheduleChanged so elements bound to those signals re-read it. Removing a schedule entry
 * and toggling the locomotive fire TrainScheduleChanged and ArrowUpdateRequest afterwards. With no
 * train, texts fall back to "?" or "Empty" and actions do nothing, except that the destroy button
 * still clears the selection.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class TrainIPC : AbstractIPC
{
    private static Train train;
    [Inject] [NotNull] private SelectionController selectionController;

    public override void Initialize(object o)
    {
        // Reset first, so an object that is neither a locomotive nor a wagon leaves no train from
        // the previous selection.
        train = null;
        if (o is LocomotiveCC loco)
        {
            train = loco.train;
        }

        if (o is TrainWagonCC wagon)
        {
            train = wagon.train;
        }

        signalBus.Fire(new Signal.TrainStatusChanged());
        signalBus.Fire(new Signal.NameChanged());
        // Fired with a null train.
        signalBus.Fire(new Signal.TrainScheduleChanged(null!));
    }

    public override void UpdateUI()
    {
        uiRepo.ButtonLabelIcon(gameObject).UIText(TrainStatus, typeof(Signal.TrainStatusChanged))
              .UIIconName(TrainStatusIcon, typeof(Signal.TrainStatusChanged), typeof(Signal.TrainScheduleChanged),
                   typeof(Signal.EverySecond)).UIAction(TrainToggle);

        uiRepo.Label(gameObject).UIText(StatusText,
                  typeof(Signal.TrainStatusChanged), typeof(Signal.TrainScheduleChanged), typeof(Signal.EverySecond))
              .UITooltip(GetStatusTooltip, TooltipPosition, TooltipPivot, TooltipAnchor);
        uiRepo.HR(gameObject);

        ScheduleUI();

        uiRepo.HR(gameObject);
        uiRepo.ButtonLabelIcon(gameObject).UIText(localization.Get("UI.Train.Destroy")).UIIcon("Close")
              .UIAction(DestroyTrain);
    }

    [CanBeNull]
    private ToolTipInfo GetStatusTooltip()
    {
        if (train != null && train.locomotive != null)
        {
            var warning = train.locomotive.Warning().Item2;
            if (warning != null) return new ToolTipInfo(warning);
        }

        return null;
    }

    private string StatusText()
    {
        // The label shows the localized second item of the locomotive's Warning(), while the
        // tooltip appears only when that item is not null.
        if (train != null && train.locomotive != null) return localization.Get(train.locomotive.Warning().Item2);
        return "?";
    }

    private void ScheduleUI()
    {
        uiRepo.Label(gameObject).UIText(localization.Get("Train.Schedule"));
        // Always five slots, whatever the schedule length; the index is copied to _i so each
        // lambda captures its own slot number rather than the shared loop variable.
        for (var i = 0; i < 5; i++)
        {
            var _i = i;
            uiRepo.ButtonLabelIcon(gameObject)
                  .UIIconName(() => GetScheduleIcon(_i), typeof(Signal.TrainScheduleChanged))
                  .UIText(() => GetScheduleText(_i), typeof(Signal.TrainScheduleChanged), typeof(Signal.NameChanged))
                  .UIAction(() => RemoveScheduleItem(_i))
                  .UITooltip("Train.Schedule.UI");
        }
    }

    private void RemoveScheduleItem(int i)
    {
        if (train != null)
        {
            var schedule = train.GetSchedule();
            // Out-of-range slots are ignored; removing shifts later entries down, e.g. removing
            // slot 1 of [A, B, C] leaves [A, C].
            if (schedule.Count > i)
            {
                schedule.RemoveAt(i);
                signalBus.Fire(new Signal.TrainScheduleChanged(train));
                signalBus.Fire(new Signal.ArrowUpdateRequest());
            }
        }
    }

    private string GetScheduleText(int i)
    {
        if (train == null || train.GetSchedule().Count <= i) return "Empty";
        // A null entry shows as empty text.
        return train.GetSchedule()[i]?.GetName() ?? "";
    }

    private string GetScheduleIcon(int i)
    {
        if (train == null || train.GetSchedule().Count <= i) return "Empty";
        return "Right";
    }

    private void DestroyTrain()
    {
        if (train != null) train.Destroy();
        selectionController.ClearSelection();
    }

    [NotNull]
    private string TrainStatusIcon()
    {
        if (train != null && train.locomotive != null)
        {
            if (train.locomotive.active == false) return "Pause";
            return "Right";
        }

        return "Empty";
    }

    private void TrainToggle()
    {
        if (train == null || train.locomotive == null) return;
        // Flips the active flag, which TrainStatusIcon shows as "Pause" when false and "Right"
        // otherwise.
        train.locomotive.active = !train.locomotive.active;
        signalBus.Fire(new Signal.TrainScheduleChanged(train));
        signalBus.Fire(new Signal.ArrowUpdateRequest());
    }

    [NotNull]
    private string TrainStatus()
    {
        if (train != null && train.locomotive != null)
            return localization.Get(train.locomotive.active ? "UI.Train.Go" : "UI.Train.Stop");
        return "?";
    }
}
