/*
 * Lists the selected combat robots in a scrollable grid of icon buttons. Each button shows the
 * robot's health, has a type tooltip, and makes the camera follow the robot when clicked.
 * Initialize stores the list in a static field and rebuilds right away. UpdateUI clears all
 * children first, so repeated calls replace the buttons rather than adding more.
 */
namespace Base {
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using Zenject;
using Object = UnityEngine.Object;

public class CombatRobotIPC : AbstractIPC {
    [Inject, NotNull]
    // ReSharper disable once NotNullMemberIsNotInitialized
    private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull]
    // ReSharper disable once NotNullMemberIsNotInitialized
    private SettlerUIFunctions settlerUIFunctions;
    [Inject, NotNull]
    // ReSharper disable once NotNullMemberIsNotInitialized
    private TaskGroupRepo taskGroupRepo;
    [Inject, NotNull]
    // ReSharper disable once NotNullMemberIsNotInitialized
    private CameraTarget cameraTarget;
    [CanBeNull]
    public static List<CombatRobotCC> robots;

    public override void Initialize(object? o) {
        robots = o as List<CombatRobotCC>;
        UpdateUI();
    }

    public override void UpdateUI() {
        // Removes the previous buttons so a rebuild does not duplicate them.
        gameObject.ClearChildren();
        
        uiRepo.Title(gameObject).UIText(localization.Get("UI.SelectedRobots"));
        uiRepo.ScrollableIconGridContainer(gameObject, out GridLayoutGroup grid, 200);
        if (robots != null) {
            if (grid != null) {
                foreach (var robot in robots) {
                    // Null robots and robots without meta data get no button.
                    if (robot != null && robot.gameObject.HasMeta()) {
                        var type = robot.GetObjectType();
                        uiRepo.ButtonIcon(grid.gameObject)
                            .UIIcon(robot.Meta().Icon)
                            .UIText(()=>GetText(robot), typeof(Signal.EverySecond))
                            .UIAction(() => { cameraTarget.Follow(robot.gameObject); })
                            .UITooltip(() => new ToolTipInfo(type), TooltipPosition, TooltipPivot, TooltipAnchor)
                            ;
                    }
                }
            }
        }
    }
    
    [NotNull]
    private string GetText([CanBeNull] CombatRobotCC robot) {
        if (robot == null) return "";
        HitpointCC hitpointCC = robot.GetComponent<HitpointCC>();
        
        // A robot without a HitpointCC shows "?".
        if (hitpointCC == null) return "?";
        
        // Health is scaled by 100 and rounded; for example, 0.734 gives 73, shown as "73%". Full
        // health, including 0.996, which rounds to 100, shows no text.
        int amount = Mathf.RoundToInt(hitpointCC.Health * 100f);
        if (amount == 100) return "";
        return $"{amount}%";
    }

}
}
