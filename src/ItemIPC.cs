/*
 * Info sub-panel for a selected item object, with one line of text and an icon that refresh every
 * second and on each new selection. The icon and the text both check for an active logistics job
 * carrying the item first, then whether the item is available. If neither applies, the text names
 * whoever holds the reservation when that holder can be resolved.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ItemIPC : AbstractIPC
{
   [Inject]
   [NotNull]
   private IconParser iconParser;
   
   [Inject]
   [NotNull]
   private LogisticsJobManager logisticsJobManager;

   private GameObject item;

   /// <summary>
   /// InfoPanelController passes the selected GameObject itself; any other argument leaves item
   /// null.
   /// </summary>
   public override void Initialize([CanBeNull] object o)
   {
      this.item = o as GameObject;
   }
   
   public override void UpdateUI()
   {
      this.uiRepo.ButtonLabelIcon(this.gameObject)
                 .UIText(this.GetText,
                         typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection))
                 .UIIconTex(this.GetIcon,
                            typeof(Signal.EverySecond), typeof(Signal.InfoPanelNewSelection))
                 .UITextEnableWrapping()
                 .UITextWidth(260)
                 .UIOverrideHeight(40);
   }

   [CanBeNull]
   private Texture GetIcon()
   {
      // Unity's null comparison makes this true once the component is destroyed, so bindings that
      // fire late get the empty icon.
      if (this == null)
      {
         return IconTextureBuffer.Get("Empty");
      }
      
      if (this.item == null)
      {
         return IconTextureBuffer.Get("Empty");
      }

      var logistics = this.logisticsJobManager
                          .ActivatedJobs
                          .FirstOrDefault(j => j.item == this.item);
      if (logistics != null)
      {
         return IconTextureBuffer.Get("Logistics");
      }

      if (this.item.Available())
      {
         return IconTextureBuffer.Get("Sleep");
      }

      return IconTextureBuffer.Get("Right");
   }

   [CanBeNull]
   private string GetText()
   {
      if (this == null || this.item == null)
      {
         return null;
      }
      
      var logistics = this.logisticsJobManager
                          .ActivatedJobs
                          .FirstOrDefault(j => j.item == this.item);
      
      // A job with no elements falls through to the availability text. The destination shown is
      // the target of the job's last element.
      if (logistics != null && logistics.elements.Any())
      {
         var lastTo = logistics.elements.Last()?.to;
         if (lastTo != null)
         {
            return this.iconParser.Parse(this.localization.Get("UI.ItemState.TransportedTo", lastTo.GetName()));
         }
      }

      if (this.item.Available())
      {
         return this.localization.Get("UI.ItemState.Available");
      }

      // The holder may be a GameObject or a component. In both cases the text names the owning
      // object's type; any other holder gets the plain "reserved" text.
      var res = item.ReservedBy();
      var go = res as UnityEngine.GameObject;
      if (go != null)
      {
         return this.localization.Get("UI.ItemState.ReservedBy", go.GetObjectType().localizedName);
      }
      var mb = res as MonoBehaviour;
      if (mb != null)
      {
         var o = mb.gameObject;
         if (o != null)
         {
            return this.localization.Get("UI.ItemState.ReservedBy", o.GetObjectType().localizedName);
         }
      }
      return this.localization.Get("UI.ItemState.Reserved");
   }
}
