/*
 * Info sub-panel with a single status line for a pasture animal, refreshed every second and on
 * each new selection.
 */
using JetBrains.Annotations;
using UnityEngine;

public class PastureAnimalIPC : AbstractIPC
{
   private PastureAnimalCC animal;
   
   public override void Initialize([CanBeNull] object o)
   {
      this.animal = o as PastureAnimalCC;
   }

   public override void UpdateUI()
   {
      this.uiRepo.Label(this.gameObject)
          .UIText(this.GetStatus, typeof(Signal.InfoPanelNewSelection), typeof(Signal.EverySecond));
   }

   /// <summary>
   /// The checks go in order: no animal, no pasture, a type with no yield, and otherwise the yield
   /// progress as a whole percentage. For example, progress 0.456 shows 46.
   /// </summary>
   [NotNull]
   private string GetStatus()
   {
      if (this.animal == null)
      {
         return "?";
      }

      if (this.animal.pasture == null)
      {
         return this.localization.Get("PastureAnimal.Status.NoPasture");
      }

      if (string.IsNullOrEmpty(this.animal.type.Yield))
      {
         return this.localization.Get("PastureAnimal.Status.NoYield");
      }

      return this.localization.Get(
                  "PastureAnimal.Status.YieldProgress",
                  Mathf.RoundToInt(this.animal.YieldProgress * 100).ToString());
   }
}
