/*
 * Shows and cycles the operating mode of a selected robot: Initialize stores the robot and fires
 * RobotModeChanged, UpdateUI builds a title and one button whose text and icon are re-read through
 * GetText and GetIcon on that signal, and clicking the button calls the robot's Cycle.
 */
using System;
using JetBrains.Annotations;
using UnityEngine.Events;

public class RobotIPC : AbstractIPC
{
    private RobotCC selectedRobot;

    public override void Initialize(object o)
    {
        // The as cast leaves selectedRobot null for any other object, and ToggleMode, GetIcon and
        // GetText each check for that.
        selectedRobot = o as RobotCC;
        signalBus.Fire(new Signal.RobotModeChanged());
    }

    public override void UpdateUI()
    {
        uiRepo.Title(gameObject).UIText(localization.Get("Robot.Mode")).UITooltip("Robot.Mode");
        uiRepo.ButtonLabelIcon(gameObject)
            .UIText(GetText, typeof(Signal.RobotModeChanged))
            .UITooltip("Robot.Mode")
            .UIIconName(GetIcon, typeof(Signal.RobotModeChanged))
            .UIAction(ToggleMode);
    }

    private void ToggleMode()
    {
        if (selectedRobot == null) return;
        selectedRobot.Cycle();
    }

    [CanBeNull]
    private string GetIcon()
    {
        if (selectedRobot == null) return null;
        return selectedRobot.mode switch
        {
            ERobotMode.NORMAL => "Right",
            ERobotMode.ECO => "Help",
            ERobotMode.OVERCLOCKED => "FastForward",
            ERobotMode.OFF => "Pause",
            _ => throw new Exception($"Invalid value {selectedRobot.mode}")
        };
    }

    private string GetText()
    {
        if (selectedRobot == null) return "?";
        return localization.Get("Robot.Mode." + selectedRobot.mode);
    }
}
