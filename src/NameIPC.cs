/*
 * Info sub-panel with an editable name field for objects that implement INameOwner. The field
 * reads the name on each new selection, and ending an edit writes the text back and fires
 * NameChanged. The field is also handed to KeyLockManager.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class NameIPC : AbstractIPC
{
   [Inject]
   [NotNull]
   private KeyLockManager lockManager;

   private INameOwner nameOwner;

   public override void Initialize([CanBeNull] object o)
   {
      this.nameOwner = o as INameOwner;
   }
   
   public override void UpdateUI()
   {
      var inp = this.uiRepo.InputField(this.gameObject, this.localization.Get("Name"))
                        .UIInputFieldText(this.GetName, typeof(Signal.InfoPanelNewSelection))
                        .UIInputFieldOnEndEdit(this.UpdateName)
                        .GetComponentNotNull<TMP_InputField>();
      this.lockManager.RegisterInputField(inp);
   }

   /// <summary>
   /// NameChanged is fired even when there is no name owner.
   /// </summary>
   private void UpdateName([NotNull] string newName)
   {
      if (nameOwner != null)
      {
         nameOwner.UpdateName(newName);
      }
      signalBus.Fire<Signal.NameChanged>();
   }

   [NotNull]
   private string GetName()
   {
      if (nameOwner != null)
      {
         return nameOwner.GetName();
      }
      return "?";
   }
}
