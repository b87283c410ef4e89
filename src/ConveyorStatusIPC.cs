/*
 * Shows a conveyor's status in an inspector panel as one button with text, icon, warning flag and
 * tooltip. Initialize keeps the inspected object when it implements IConveyorStatus. UpdateUI
 * binds four getters that read that stored conveyor and its Warning() result. Text, icon and
 * warning are re-run on each EverySecond or InfoPanelNewSelection signal.
 */
#nullable enable

using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ConveyorStatusIPC : AbstractIPC
{
  [Inject, NotNull] IconParser      iconParser;
  [Inject, NotNull] SelectionController selectionController;
  [Inject, NotNull] CameraTarget        cameraTarget;
  [Inject, NotNull][ItemNotNull] List<ActorCC> actors;

  IConveyorStatus? conveyor;

  public override void Initialize([CanBeNull] object o)
  {
    conveyor = o as IConveyorStatus;
    Debug.Log($"conveyor = {conveyor}");
  }

  public override void UpdateUI()
  {
    uiRepo.ButtonLabelIcon(gameObject)
          .UIText(GetText,  typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection))
          .UIIconTex(GetIcon, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection))
          .UIWarning(GetWarning, typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection))
          .UITooltip(GetToolTip, TooltipPosition, TooltipPivot, TooltipAnchor)
          .UITextEnableWrapping()
          .UIOverrideHeight(40f);
  }

  [CanBeNull]
  ToolTipInfo? GetToolTip()
  {
    if (conveyor == null) { return null; }

    var (hasWarning, warning) = conveyor.Warning();
    return hasWarning ? new ToolTipInfo(warning) : null;
  }

  /// <summary>
  /// A destroyed component or a missing conveyor also reports a warning, so the panel flags those
  /// cases just like a real conveyor warning.
  /// </summary>
  bool GetWarning()
  {
    if (this == null)       { return true; }
    if (conveyor == null)   { return true; }
    if (conveyor.Warning().HasWarning) { return true; }

    return false;
  }

  [CanBeNull]
  Texture GetIcon()
  {
    // Unity's overloaded == makes this true once the component is destroyed, so a refresh that
    // arrives after teardown gets the empty icon.
    if (this == null) { return IconTextureBuffer.Get("Empty"); }
    if (conveyor == null) { return IconTextureBuffer.Get("Empty"); }

    // With no warning the icon is null, so a working conveyor shows no icon rather than the empty
    // one.
    return conveyor.Warning().HasWarning ? IconTextureBuffer.Get("Warning") : null;
  }

  [CanBeNull]
  string GetText()
  {
    if (iconParser == null) { throw new NullReferenceException(nameof(iconParser)); }
    if (localization == null) { throw new NullReferenceException(nameof(localization)); }

    // A missing, null-reporting or disabled conveyor shows the under-construction text instead of
    // being asked for a warning key.
    if (conveyor == null || conveyor.IsNull() || (conveyor is MonoBehaviour behaviour && !behaviour.enabled))
      return localization.Get("Workshop.Status.UnderConstruction");

    try {
      return iconParser.Parse(localization.Get(conveyor.Warning().WarningKey));
    } catch (Exception e) {
      throw new Exception("3: ", e);
    }
  }
}
