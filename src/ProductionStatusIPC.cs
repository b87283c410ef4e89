/*
 * Shows one status button for a producing object, refreshed every second and on a new selection.
 * The text, icon, warning flag and tooltip are each derived separately from the workshop's
 * warning, its current recipe and, as a fallback, any actor's Produce action aimed at it. Clicking
 * the button selects the actor doing that work and makes the camera follow it.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using static ExtMetaGameObject;

public class ProductionStatusIPC : AbstractIPC
{
    private IProductionStatus workshop;
    [Inject, NotNull] private IconParser iconParser;
    [Inject, NotNull] private SelectionController selectionController;
    [Inject, NotNull] private CameraTarget cameraTarget;
    [Inject, NotNull, ItemNotNull] private List<ActorCC> actors;

    public override void Initialize([CanBeNull] object o)
    {
        workshop = o as IProductionStatus;
    }

    public override void UpdateUI()
    {
        uiRepo.ButtonLabelIcon(gameObject).UIText(GetText, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection)).UIIconTex(GetIcon, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection)).UIWarning(GetWarning, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection)).UITooltip(GetToolTip, TooltipPosition, TooltipPivot, TooltipAnchor).UIAction(FocusProducer).UITextEnableWrapping().UIOverrideHeight(40);
    }

    [CanBeNull]
    private ToolTipInfo GetToolTip()
    {
        // The tooltip prefers the warning's reason key; without one it shows the current recipe,
        // and with neither it returns null.
        if (this == default) return default;
        if (workshop == default) return default;
        var warning = workshop.Warning();
        if (warning.warning)
        {
            var msg = warning.reasonKey;
            if (msg != default)
            {
                return new ToolTipInfo(msg);
            }
        }
        var recipe = workshop.CurrentRecipe();
        if (recipe != default)
        {
            return new ToolTipInfo(recipe);
        }
        return default;
    }

    private bool GetWarning()
    {
        // Having no workshop counts as a warning.
        if (this == default) return true;
        if (workshop == default) return true;
        if (workshop.Warning().warning) return true;
        return false;
    }

    [CanBeNull]
    private Texture GetIcon()
    {
        // Checks in order: no workshop gives Empty, a warning gives Warning, then the first output
        // of the current recipe.
        if (this == default) return IconTextureBuffer.Get("Empty");
        if (workshop == default) return IconTextureBuffer.Get("Empty");
        if (workshop.Warning().warning) return IconTextureBuffer.Get("Warning");
        var recipe = workshop.CurrentRecipe();
        if (recipe == default || recipe.outputs == default) return IconTextureBuffer.Get("Empty");
        // A recipe with an empty outputs array falls through to the actor search below.
        var outputs = recipe.outputs.FirstOrDefault();
        if (outputs != default) return outputs.GetIcon();
        try
        {
            // When AvailableGeneric reports the workshop unavailable, the icon comes from the job
            // of a Produce action that targets it. This may return null if that job has no
            // outputs.
            if (!ExtGameObjectReservation.AvailableGeneric(workshop))
            {
                if (actors == default) throw new System.NullReferenceException("actors");
                Actions.Produce pt = GetProdtask();
                if (pt != default && pt.job != default)
                {
                    return pt.job.outputs.FirstOrDefault()?.GetIcon();
                }
            }
        }
        catch (Exception e)
        {
            // The numbered prefix in the wrapped exception marks which step failed.
            throw new Exception("2: ", e);
        }
        return IconTextureBuffer.Get("Empty");
    }

    [CanBeNull]
    private string GetText()
    {
        if (iconParser == null) throw new System.NullReferenceException("iconParser");
        if (localization == null) throw new System.NullReferenceException("localization");
        // A null reference, an object IsNull reports as null, or a disabled behaviour is all shown
        // as under construction.
        if (workshop == default || ExtGameObject.IsNull(workshop) || (workshop is UnityEngine.MonoBehaviour Bh && Bh.enabled == false))
        {
            return localization.Get("Workshop.Status.UnderConstruction");
        }
        // An automatic workshop with no job or inputs, but with items left in its output boxes, is
        // reported as full.
        if (workshop is AutomaticWorkshopCC aws)
        {
            if (aws.job == default || aws.job.inputs == default)
            {
                if (!aws.OutputBoxesEmpty())
                {
                    return localization.Get("Workshop.Status.OutputBoxFull");
                }
            }
        }
        try
        {
            var recipe = workshop.CurrentRecipe();
            if (recipe != null && !workshop.Warning().warning)
            {
                // Completion is floored to a percent, e.g. 0.637 gives 63.
                return localization.Get("UI.Producing", iconParser.Parse(recipe.GetOutputString(false)), Mathf.FloorToInt(workshop.CurrentCompletion() * 100).ToString());
            }
        }
        catch (Exception e)
        {
            throw new Exception("1: ", e);
        }
        if (workshop == default) throw new System.NullReferenceException("workshop");
        try
        {
            if (!ExtGameObjectReservation.AvailableGeneric(workshop))
            {
                if (actors == default) throw new System.NullReferenceException("actors");
                // When the workshop is unavailable and an actor's task holds a Produce action for
                // it, that job's output is shown at 0 percent.
                var pt = GetProdtask();
                if (pt != default && pt.job != default)
                {
                    return localization.Get("UI.Producing", iconParser.Parse(pt.job.GetOutputString(false)), "0");
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception("2: ", e);
        }
        if (workshop == default) throw new System.NullReferenceException("workshop");
        try
        {
            // In the last resort the localized warning reason is shown, passed through the icon
            // parser.
            return iconParser.Parse(localization.Get(workshop.Warning().reasonKey));
        }
        catch (Exception e)
        {
            throw new Exception("3: ", e);
        }
    }

    [CanBeNull]
    private Actions.Produce GetProdtask() => actors
         .Where(a => a != default && a.workSystem != default && a.workSystem.task != default)
        .SelectMany(a => a.workSystem.task.actions).OfType<Actions.Produce>()
        .FirstOrDefault(a => a.workshop == workshop);

    /// <summary>
    /// Selects the actor that is producing for this workshop and makes the camera follow it. It
    /// does nothing if no such actor or job is found.
    /// </summary>
    private void FocusProducer()
    {
        if (this != default && workshop != default)
        {
            if (actors == default) throw new System.NullReferenceException("actors");
            var t = GetProductionTask();
            if (t != default && t.job != default)
            {
                var actor = GetActor(t);
                if (actor != default && actor.gameObject != default)
                {
                    if (selectionController != default) selectionController.SelectObject(actor.gameObject);
                    if (cameraTarget != default) cameraTarget.Follow(actor.gameObject);
                }
            }
        }
    }

    [CanBeNull]
    private ActorCC GetActor([NotNull] Actions.Produce prodtask) => actors.FirstOrDefault(a => a != default && a.workSystem != default && a.workSystem.task != default && a.workSystem.task.actions.Contains(prodtask));

    [CanBeNull]
    private Actions.Produce GetProductionTask() => actors
         .Where(a => a != default && a.workSystem != default && a.workSystem.task != default)
        .SelectMany(a => a.workSystem.task.actions)
        .OfType<Actions.Produce>()
        .FirstOrDefault(a => a != null && a.workshop == workshop);
}
