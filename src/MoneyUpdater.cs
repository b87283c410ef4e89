/*
 * Writes the current money value from GlobalInfo into this object's TextMeshPro text once per
 * second, through a callback registered with EverySecondManager against this game object.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class MoneyUpdater : MonoBehaviour
{
   [Inject]
   [NotNull]
   private GlobalInfo globalInfo;

   private TextMeshProUGUI text;
   
   [Inject]
   private void Init([NotNull] EverySecondManager everySecondManager)
   {
      this.text = this.gameObject.GetComponentNotNull<TextMeshProUGUI>();
      everySecondManager.Register(() => { this.text.text = this.globalInfo.Money.ToString(); }, this.gameObject, "Update Money");
   }
}
