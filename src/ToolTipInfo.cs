/*
 * Holds a tooltip's title and extra lines, built by one constructor per source: raw strings, an
 * object type, a localization key, a recipe, a mod's info, or tier cargo targets. Constructors
 * that call Inject fill the injected services before reading them, and optional services may stay
 * null, in which case the lines that depend on them are skipped. The key-only constructor stores
 * just localizationBaseKey, which ToolTipShower turns into a title and a ".Desc" line when the
 * popup opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ToolTipInfo
{
    /// <summary>
    /// When non-null, ToolTipShower overwrites both texts with lookups of this key and of this key
    /// plus ".Desc".
    /// </summary>
    public string localizationBaseKey;
    public string tooltipTextMain;
    [NotNull] public List<string> tooltipTextAdditional;

    [Inject, NotNull] private Localization localization;
    [InjectOptional, CanBeNull] private InventoryTracker inventoryTracker;
    [InjectOptional, CanBeNull] private ItemInfoTool itemInfoTool;
    [InjectOptional, CanBeNull] private TagRepo tagRepo;
    [InjectOptional, CanBeNull] private ProductionTargetCalculator productionTargetCalculator;

    public ToolTipInfo([CanBeNull] string text, [NotNull] params string[] additional)
    {
        if(additional == null) throw new ArgumentNullException(nameof(additional));
        // A null title is shown as "?".
        tooltipTextMain = text ?? "?";
        tooltipTextAdditional = additional.ToList();
    }

    public ToolTipInfo([JetBrains.Annotations.NotNull] ObjectType type)
    {
        if(type == null) throw new ArgumentNullException(nameof(type));
        // Must run before localization or the optional services below are read; the plain-string
        // constructor does not call it.
        this.Inject();
        this.tooltipTextMain = type.localizedName;
        this.tooltipTextAdditional = type.tooltipTexts?.ToList() ?? new List<string>();
        
        if (type.IsItem && itemInfoTool != null)
        {
            // The import and export prices are appended to the last existing line rather than
            // added as new lines, and the import price is twice the export price; for example, a
            // price of 5 shows import 10 and export 5. With an empty list, lastadd starts as null
            // and the notes become the only line.
            string lastadd = this.tooltipTextAdditional.LastOrDefault();
            this.tooltipTextAdditional.Remove(lastadd);
            if (itemInfoTool.CanBeImported(type))
            {
                lastadd += "\n  " + localization.Get("UI.Item.Import", (itemInfoTool.Price(type) * 2).ToString());
            }
            if(itemInfoTool.CanBeExported(type))
            {
                lastadd += "\n  " + localization.Get("UI.Item.Export", itemInfoTool.Price(type).ToString());
            }
            this.tooltipTextAdditional.Add(lastadd);
        }
    }
    
    public ToolTipInfo([JetBrains.Annotations.NotNull] string text)
    {
        if(text == null) throw new ArgumentNullException(nameof(text));
        this.localizationBaseKey = text;
    }

    public ToolTipInfo([JetBrains.Annotations.NotNull] Recipe recipe)
    {
        if(recipe == null) throw new ArgumentNullException(nameof(recipe));
        this.Inject();
        this.tooltipTextAdditional = new List<string>();
        
        // A recipe without outputs keeps an empty list and no title.
        if (recipe.outputs == null || !recipe.outputs.Any())
        {
            return;
        }

        List<string> list = new List<string>();
        // A custom name replaces the title and also drops the first output's description line.
        if (!string.IsNullOrEmpty(recipe.customName))
        {
            this.tooltipTextMain = localization.Get(recipe.customName); 
        }
        else
        {
            ObjectType outputType = recipe.outputs.FirstOrDefault(); 
            if(outputType != null)
            {
                this.tooltipTextMain = outputType.localizedName;
                list.Add(outputType.localizedDesc);
            }
        }

        // Identical input types are grouped, and a count prefix appears only for more than one;
        // for example, inputs A, A, B give "#A# 2x …" and "#B# …".
        list.Add("<b>" + localization.Get("UI.Recipe.Inputs") + "</b>\n" +
                 recipe.inputs.Where(e => e != null).GroupBy(e => e).Where(e => e.Key != null)
                     .Select(e => "#" + e.Key.name + "# " + ((e.Count() > 1) ? (e.Count() + "x ") : "") +
                                  e.Key.localizedName).Cat("\n"));
        // With probabilities, outputs are paired by position with their chances and are not
        // grouped; Zip stops at the shorter list, and 0.25 shows as 25%.
        if (recipe.probabilities != null)
        {
            list.Add(
                "<b>" + localization.Get("UI.Recipe.Outputs") + "</b>\n" +
                (recipe.outputs.Zip(
                     recipe.probabilities, (e, prob) =>
                             $"#{e.name}# {e.localizedName} ({Mathf.Round(prob * 100)}%)")
                 .Cat("\n"))
            );
        }
        else
        {list.Add("<b>" + localization.Get("UI.Recipe.Outputs") + "</b>\n" + recipe.outputs.Where(e => e != null)
                             .GroupBy(e => e).Where(e => e.Key != null)
                             .Select(e => "#" + e.Key.name + "# " + ((e.Count() > 1) ? (e.Count() + "x ") : "") +
                                          e.Key.localizedName).Cat("\n")); }

        list.Add(localization.Get("UI.ProductionTime", recipe.buildtime.ToString()));
        this.tooltipTextAdditional = list;
    }

    public ToolTipInfo([JetBrains.Annotations.NotNull] UserModInfoCollection modInfoCollection)
    {
        if(modInfoCollection == null) throw new ArgumentNullException(nameof(modInfoCollection));
        this.Inject();        
        // Both modinfo and authors are needed for the full listing. Otherwise the title is "!"
        // plus the directory, followed by an error line.
        if(modInfoCollection.modinfo != null && modInfoCollection.authors != null)
        {
            this.tooltipTextMain = localization.Get("Mod." + modInfoCollection.modinfo.ModName);
            string containedObjectTypes = modInfoCollection.thingsAdded.Cat(", ");
            this.tooltipTextAdditional = new List<string>
            {
                "<i>" + localization.Get($"Mod.{modInfoCollection.modinfo.ModName}.Desc") + "</i><br>",
                localization.Get("Mod.MadeBy") + ": " + modInfoCollection.authors.Where(a => a != null).Select(a => a.AuthorName).Cat(", "),
                localization.Get("Mod.Version") + ": " + modInfoCollection.modinfo.Version,
                localization.Get("Mod.Requires") + ": " + modInfoCollection.modinfo.Required?.Cat(", "),
                localization.Get("Mod.Contains") + ": " + containedObjectTypes
            };
            this.tooltipTextAdditional.Add(localization.Get(modInfoCollection.own ? "Mod.Owned" : "Mod.Steam") ?? "");
            if (modInfoCollection.ErrorMessages != null)
            {
                this.tooltipTextAdditional.Add("#unhappy Errors: " + modInfoCollection.ErrorMessages);
            }
        }
        else
        {
            this.tooltipTextMain = "!" + modInfoCollection.Directory;
            this.tooltipTextAdditional = new List<string> {"#unhappy Error loading mod.", modInfoCollection.ErrorMessages};
        }
    }

    /// <summary>
    /// Uses the localization passed in rather than an injected one. Each non-zero target lists how
    /// many matching items the cargo holds against the target, and reached targets are drawn grey;
    /// for example, target 3 with 2 in cargo shows "2/3" normally, while 3 in cargo shows a grey
    /// "3/3".
    /// </summary>
    public ToolTipInfo([JetBrains.Annotations.NotNull] Dictionary<ObjectType, int> targets, [JetBrains.Annotations.NotNull] List<ObjectType> cargo, int tier, Localization localization)
    {
        if (targets is null)
        {
            throw new ArgumentNullException(nameof(targets));
        }

        string description = "";
        foreach (KeyValuePair<ObjectType, int> target in targets)
        {
            if (target.Value != 0 && target.Key != null)
            {
                int actual = cargo.Count(e => e == target.Key);
                description += actual < target.Value ?
                    $" #{target.Key.name}# {target.Key.localizedName}: {actual}/{target.Value}\n" :
                    $" #{target.Key.name}# <color=#777777>{target.Key.localizedName}: {actual}/{target.Value}</color>\n";
            }
        }

        if (localization is null)
        {
            throw new NullReferenceException(nameof(localization));
        }
        this.tooltipTextMain = localization.Get("UI.TargetsForTier", tier.ToString());
        // TrimEnd removes the newline left after the last entry.
        this.tooltipTextAdditional = new List<string> {description.TrimEnd()};
    }
}
