/*
 * Info sub-panel for an object that can be mined. It shows up to five distinct content types with
 * their counts, plus a difficulty label and a required-tool label. Each slot is tied to a fixed
 * index, and its icon, count, colour and tooltip are recomputed from GetMineables when
 * InfoPanelNewSelection or MiningTaskExecuted fires. Slots past the number of distinct types show
 * an empty icon, a blank count, a transparent image and no tooltip.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class MineableIPC : AbstractIPC
{
   [Inject]
   [NotNull]
   private ObjectTypeRepo objectTypeRepo;

   public GameObject selectedObject;

   public override void Initialize([CanBeNull] object o)
   {
      this.selectedObject = o as GameObject;
   }

   public override void UpdateUI()
   {
      this.uiRepo.Label(this.gameObject).UIText(this.localization.Get("UI.CanBeMined") + ": ");
      var ig = this.uiRepo.IconGridContainer(this.gameObject, 1, 6);
      // Copying i into i1 gives each slot's lambdas their own index, because a for-loop variable
      // is shared across iterations in C# closures.
      for (int i = 0; i < 5; i++)
      {
         var i1 = i;
         this.uiRepo.ButtonIcon(ig)
             .UIIconTex(() => this.Icon(i1),
                        typeof(Signal.InfoPanelNewSelection), typeof(Signal.MiningTaskExecuted))
             .UIText(() => this.Count(i1),
                     typeof(Signal.InfoPanelNewSelection), typeof(Signal.MiningTaskExecuted))
             .UITooltip(() => this.ToolTipGen(i1), TooltipPosition, TooltipPivot, TooltipAnchor)
             .UIColorImage(() => this.Exists(i1) ? Color.white : new Color(0, 0, 0, 0),
                           typeof(Signal.InfoPanelNewSelection), typeof(Signal.MiningTaskExecuted))
             .UIDisableBackground().UIDisableHighlight();
      }
      
      this.uiRepo.Label(this.gameObject)
          .UIText(this.MiningDifficulty, typeof(Signal.InfoPanelNewSelection))
          .UITooltip("UI.MiningDifficulty");
      this.uiRepo.Label(this.gameObject)
          .UIText(this.RequiredToolText, typeof(Signal.InfoPanelNewSelection))
          .UITooltip("UI.RequiredTool");
   }

   /// <summary>
   /// Names the weakest tool that meets the requirement, or "??" if no tool type does. For example,
   /// a required level of 3 with matching tools of effect 2, 3 and 5 picks the one with effect 3. A
   /// level of 1 or less needs no tool.
   /// </summary>
   private string RequiredToolText()
   {
      if (this.selectedObject == null)
      {
         return "?";
      }

      if (!this.selectedObject.HasMeta())
      {
         return "?";
      }

      var mi = this.selectedObject.GetObjectType().mineableInfo;
      if (mi == null)
      {
         return "?";
      }
      
      var lvl = mi.RequiredToolLevel;
      if (lvl <= 1)
      {
         return this.localization.Get("UI.RequiredTool.None");
      }

      var realtool = this.objectTypeRepo.All
                         .Where(t => t.toolInfo != null &&
                                     t.toolInfo.TaskType == mi.RequiredToolType &&
                                     t.toolInfo.BaseEffect >= lvl)
                         .OrderBy(t => t.toolInfo.BaseEffect)
                         .FirstOrDefault();
      if (realtool == null)
      {
         return "??";
      }

      return this.localization.Get("UI.RequiredTool.Lvl", realtool.localizedName);
   }

   /// <summary>
   /// The bands are based on TimeToMine: 60 or more is very hard, 45 to under 60 is hard, 30 to
   /// under 45 is normal, and below 30 is easy. For example, 50 gives Hard.
   /// </summary>
   private string MiningDifficulty()
   {
      if (this.selectedObject == null)
      {
         return "?";
      }
      
      var ot = this.selectedObject.GetObjectType();
      if (ot.mineableInfo == null)
      {
         return "?";
      }

      if (ot.mineableInfo.TimeToMine >= 60)
      {
         return this.localization.Get("MiningDifficulty.VeryHard");
      }
      if (ot.mineableInfo.TimeToMine >= 45)
      {
         return this.localization.Get("MiningDifficulty.Hard");
      }
      if (ot.mineableInfo.TimeToMine >= 30)
      {
         return this.localization.Get("MiningDifficulty.Normal");
      }

      return this.localization.Get("MiningDifficulty.Easy");
   }

   [CanBeNull]
   private ToolTipInfo ToolTipGen(int i)
   {
      var e = this.GetMineables();
      if (e == null)
      {
         return null;
      }


      var l = e.Distinct().ToList();

      if (l.Count <= i)
      {
         return null;
      }
      
      return new ToolTipInfo(l.ElementAt(i).NN("?"));
   }

   private bool Exists(int i)
   {
      var e = this.GetMineables();
      if (e == null)
      {
         return false;
      }

      return e.Distinct().Count() > i;
   }

   /// <summary>
   /// Distinct keeps the order of first occurrence, so slot i counts all copies of the i-th new
   /// type. For example, content of stone, stone, iron gives slot 0 a count of "2", slot 1 a count
   /// of "1", and leaves slots 2 to 4 blank.
   /// </summary>
   [CanBeNull]
   private string Count(int i)
   {
      if (this.GetMineables() == null || this.GetMineables().Distinct().Count() <= i)
      {
         return "";
      }
      var type = this.GetMineables().Distinct().ElementAt(i);
      return this.GetMineables().Where(t => t == type).Count().ToString();
   }
   
   [CanBeNull]
   private Texture Icon(int i)
   {
      var e = this.GetMineables();
      if (e == null)
      {
         return IconTextureBuffer.Get("Empty");
      }

      var l = e.Distinct().ToList();

      if (l.Count <= i)
      {
         return IconTextureBuffer.Get("Empty");
      }

      return l.ElementAt(i)?.GetIcon();
   }

   /// <summary>
   /// The result is a lazy query, so every caller re-reads the object's current content. Null
   /// entries are dropped before each one is looked up in objectTypeRepo.
   /// </summary>
   [CanBeNull]
   private IEnumerable<ObjectType> GetMineables()
   {
      var go = this.selectedObject.Real();
      if (go == null)
      {
         return null;
      }
      return go.AccessMineableContent().NotNull().Select(this.objectTypeRepo.Get);
   }
}
