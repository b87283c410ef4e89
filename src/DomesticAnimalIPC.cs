/*
 * Shows a domestic animal with a recruit button. Initialize keeps the animal. Recruit runs its
 * recruitment and, one frame later through NextFrameManager, fires SelectionChanged for the
 * animal's GameObject.
 */
#nullable enable

using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DomesticAnimalIPC : AbstractIPC
{
  [Inject, NotNull] NextFrameManager nextFrameManager;

  public DomesticAnimalCC? animal;

  public override void Initialize([CanBeNull] object o)
  {
    animal = o as DomesticAnimalCC;
  }

  public override void UpdateUI()
  {
    uiRepo.Title(gameObject)
          .UIText(localization.Get("UI.DomesticAnimal"))
          .UITooltip(() => new ToolTipInfo("UI.DomesticAnimal"), TooltipPosition, TooltipPivot, TooltipAnchor);
    uiRepo.ButtonLabelIcon(gameObject)
          .UIIcon("People")
          .UIText(localization.Get("UI.Recruit.It"))
          .UITooltip(() => new ToolTipInfo("UI.Recruit"), TooltipPosition, TooltipPivot, TooltipAnchor)
          .UIAction(Recruit);
  }

  void Recruit()
  {
    // Unity's bool conversion treats a destroyed animal as absent too.
    if (!animal) { return; }
    animal!.ExecuteRecruitment();
    // The GameObject is read now, so the deferred callback uses it even if Initialize replaces the
    // field before then.
    var _animal = animal!.gameObject;
    nextFrameManager.Register(() => signalBus.Fire(new Signal.SelectionChanged{gameObject = _animal}));
  }
}
