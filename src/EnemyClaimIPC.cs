/*
 * Lists the enemies guarding a selected claim and offers an attack on it. The claim is kept in a
 * static field, so the static per-slot getters can read it and every instance shares the latest
 * selection. UpdateUI builds twelve fixed enemy slots, each bound by index to the claim's
 * ValidEnemiesToDefeat. It then adds an attack button that is enabled while any combat robot entry
 * is non-null.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class EnemyClaimIPC : AbstractIPC
{
  [CanBeNull] static EnemyClaimCC? selectedClaim;

  [Inject, NotNull] CameraTarget        cameraTarget;
  [Inject, NotNull] AttackUtil          attackUtil;
  [Inject, NotNull] List<CombatRobotCC>   combatRobots;
  [Inject, NotNull] List<EnemyClaimCC>    enemyclaims;
  [Inject, NotNull] SelectionController selectionController;

  public override void Initialize([CanBeNull] object o)
  {
    selectedClaim = o as EnemyClaimCC;

    // Firing these signals on each new selection lets anything subscribed to them refresh for the
    // new claim.
    signalBus.Fire<Signal.ActorDied>();
    signalBus.Fire<Signal.TamingStateChanged>();
    signalBus.Fire<Signal.TaskPriorityChanged>();
  }

  public override void UpdateUI()
  {
    PanelEnemies();
    PanelAttack();
  }

  void PanelAttack()
  {
    uiRepo.ButtonLabelIcon(gameObject)
          .UIText(localization.Get("UI.AttackCamp"))
          .UIEnabled(AttackEnabled, typeof(Signal.EverySecond), typeof(Signal.CombatStateChanged))
          .UIIcon("Fight")
          .UITooltip("UI.AttackCamp")
          .UIAction(Attack);
  }

  bool AttackEnabled() => combatRobots.Any(r => r != null);

  void Attack()
  {
    if (selectedClaim != null) { attackUtil.ProcessAttack(selectedClaim); }
  }

  void PanelEnemies()
  {
    uiRepo.ScrollableIconGridContainer(gameObject, out var container);
    if (container == null) { throw new NullReferenceException(nameof(container)); }
    // The grid always has twelve slots, whatever the enemy count; slots whose index finds no enemy
    // fall back to the empty icon, blank text and no tooltip.
    for (var i = 0; i < 12; i++) {
      // Copying the loop variable gives each slot's lambdas their own index; capturing i directly
      // would leave every slot reading its final value, 12.
      var _i = i;
      uiRepo.LabelIcon(container.gameObject)
            .UIIconTex(() => GetEnemyIcon(_i), typeof(Signal.EverySecond))
            .UIEnabled(() => GetEnemyColor(_i), typeof(Signal.EverySecond))
            .UIText(() => GetEnemyHealth(_i), typeof(Signal.EverySecond))
            .UIAction(() => FollowEnemy(_i))
            .UITooltip(() => EnemyTooltip(_i), TooltipPosition, TooltipPivot, TooltipAnchor);
    }
    uiRepo.HR(gameObject);
  }

  void FollowEnemy(int i)
  {
    var obj = selectedClaim.Real()?.ValidEnemiesToDefeat.SafeGetByIndex(i)?.gameObject;
    if (obj != null) {
      cameraTarget.Follow(obj);
      selectionController.SelectObject(obj);
    }
  }

  [CanBeNull]
  static Texture2D GetEnemyIcon(int i)
  {
    if (selectedClaim == null)
      return IconTextureBuffer.Get("Empty");

    var enemy = selectedClaim.ValidEnemiesToDefeat.NotNull().SafeGetByIndex(i);
    if (enemy == null || enemy.gameObject == null)
      return IconTextureBuffer.Get("Empty");

    // An enemy without meta data has no icon to show, so it falls back to the empty one.
    if (!enemy.gameObject.HasMeta())
      return IconTextureBuffer.Get("Empty");

    return enemy.Meta().Icon;
  }

  [NotNull]
  static string GetEnemyHealth(int i)
  {
    if (selectedClaim == null) { return ""; }
    var enemy = selectedClaim.ValidEnemiesToDefeat.NotNull().SafeGetByIndex(i);
    if (enemy == null) { return ""; }

    var hitpoint = enemy.GetComponent<HitpointCC>();
    if (hitpoint)
    {
      // Health is scaled to a percent: 0.456 becomes 46 and shows "46%". A value that rounds to
      // 100 shows nothing, so full-health enemies stay unlabeled.
      var healthPercent = Mathf.RoundToInt(hitpoint.Health * 100);
      if (healthPercent == 100) { return ""; }
      return $"{healthPercent}%";
    }

    return "";
  }

  [CanBeNull]
  static ToolTipInfo EnemyTooltip(int i)
  {
    if (selectedClaim == null) { return null; }
    var enemy = selectedClaim.ValidEnemiesToDefeat.NotNull().SafeGetByIndex(i);
    if (enemy == null) { return null; }
    return new ToolTipInfo(enemy.GetObjectType());
  }

  /// <summary>
  /// A lifted comparison against a null count yields false, so with no claim every slot is
  /// disabled; with three enemies, slots 0 to 2 are enabled.
  /// </summary>
  static bool GetEnemyColor(int i) => selectedClaim.Real()?.ValidEnemiesToDefeat.Count() > i;
}
