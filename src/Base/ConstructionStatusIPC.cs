/*
 * Shows one status button for a construction job. Its icon, text, tooltip, warning flag and
 * enabled state come from the job's progress, ingredients and worker checks. They refresh every
 * second and on a new selection. Clicking selects whatever ProducedBy returns and makes the camera
 * follow it. A null job gives the completion text and a disabled button.
 */
namespace Base {
using System;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Assertions;
using JetBrains.Annotations;
using Zenject;
using Object = UnityEngine.Object;

public class ConstructionStatusIPC : AbstractIPC {
    private ConstructionJobCC cj;
    [Inject, NotNull]
    // ReSharper disable once NotNullMemberIsNotInitialized
    private SelectionController selectionController;
    [Inject, NotNull]
    // ReSharper disable once NotNullMemberIsNotInitialized
    private CameraTarget cameraTarget;

    public override void Initialize(object? o) {
        cj = o as ConstructionJobCC;
    }
    public override void UpdateUI() {
        uiRepo.ButtonLabelIcon(gameObject)
            .UIIconTex(GetIcon, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection))
            .UIText(GetText, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection))
            .UITooltip(() => new ToolTipInfo(GetTooltipString()), TooltipPosition, TooltipPivot, TooltipAnchor)
            .UITextWidth(260)
            .UIWarning(Warning, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection))
            .UIEnabled(Enabled, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection))
            .UIOverrideHeight(50)
            .UIAction(FocusColonist)
            .UITextEnableWrapping()
            ;
    }

    private void FocusColonist() {
        if (cj != null) {
            var e = cj.ProducedBy();
            if (e != null) {
                selectionController.SelectObject(e.gameObject);
                cameraTarget.Follow(e.gameObject);
            }
        }
    }
    [CanBeNull]
    private Texture2D GetIcon() {
        // Unity's overloaded == reports a destroyed component as null, so a delegate firing after
        // the panel is gone gets a placeholder.
        if (this == null) {
            return IconTextureBuffer.Get("Empty");
        }

        if (cj == null) {
            return IconTextureBuffer.Get("Empty");
        }
            
        if (cj.InProgress()) {
            return IconTextureBuffer.Get("Build");
        }

        // The icon is "Build" when the job is in progress, or when ingredients are present and
        // ConstructionWorkerExists(false) holds. Otherwise it is "Warning", the same condition as
        // Warning().
        if (cj.IngredientsPresent() && cj.ConstructionWorkerExists(false)) {
            return IconTextureBuffer.Get("Build");
        }

        return IconTextureBuffer.Get("Warning");
    }

    private string GetText() {
        if (this == null) {
            return "1";
        }
        if (cj == null) {
            return localization.Get("UI.Build.ConstructionComplete");
        }
        // Checks run in a fixed order and the first failure decides the text. A worker that passes
        // the check with true but fails it with false gives NoTool.
        if (!cj.ConstructionWorkerExists(true)) {
            return localization.Get("UI.Build.NoWorker");
        }
        if (!cj.ConstructionWorkerExists(false)) {
            return localization.Get("UI.Build.NoTool");
        }

        if (cj.InProgress()) {
            return localization.Get("UI.Build.InProgress");
        }
            
        if (cj.IngredientsPresent()) {
            return localization.Get("UI.Build.AwaitingConstruction");
        }

        // Names the missing ingredient when there is one; otherwise it falls back to the awaiting
        // text.
        var dmg = cj.MissingIngredient();
        if (dmg == null) {
            return localization.Get("UI.Build.AwaitingConstruction");
        }
        return localization.Get("UI.Build.MissingMaterials.Explicit", dmg.localizedName);
    }

    [NotNull]
    private string GetTooltipString() {
        if (this == null) {
            return "";
        }
        if (cj == null) {
            return "";
        }
        if (!cj.ConstructionWorkerExists(true)) {
            return "UI.Build.NoWorker";
        }
        if (!cj.ConstructionWorkerExists(false)) {
            return "UI.Build.NoTool";
        }

        if (cj.InProgress()) {
            return "UI.Build.InProgress";
        }
            
        if (cj.IngredientsPresent()) {
            return "UI.Build.AwaitingConstruction";
        }

        return "UI.Build.MissingMaterials";
    }
    
    private bool Enabled() {
        return cj != null;
    }

    private bool Warning() {
        // True exactly when GetIcon returns "Warning" for a non-null job: the job is not in
        // progress and either ingredients or the worker check with false is missing.
        return cj != null && !cj.InProgress() && (!cj.IngredientsPresent() || !cj.ConstructionWorkerExists(false));
    }

}
}
