/*
 * Answers item questions for the economy: whether an object type is produced by any workshop
 * recipe, whether it is mined, whether it may be imported or exported, and what it costs at a
 * given quality. Import and export checks run type flags, per-item overrides and the campaign tier
 * before the produced and mined tests. Price combines an override or ingredient prices
 * recursively. The three lookup generators that CanBeImported, CanBeExported and Price query live
 * in fields, and ResetBuffer drops them so the next query builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
public class ItemInfoTool
{
    [Inject, NotNull] CampaignProgress campaignProgress                 = default;
    [Inject, NotNull] ObjectTypeRepo objectTypeRepo                     = default;

    [Inject, NotNull] ProductionResolver productionResolver             = default;

    private LookupGenerator<ObjectType, bool> IsProducedLookup;
    /// <summary>
    /// Nulls every lookup field; each public query then rebuilds its generator on its next call.
    /// </summary>
    public void ResetBuffer() {
        IsProducedLookup = null;
        IsMinedLookup = null;
        
        CanBeImportedLookup = null;
        CanBeExportedLookup = null;

        PriceLookup = null;
    }
    
    /// <summary>
    /// Answers by scanning the whole repo through _IsProduced.
    /// </summary>
    [Pure] public bool IsProduced([NotNull] ObjectType objectType) {
        if(IsProducedLookup == null)
            IsProducedLookup = new LookupGenerator<ObjectType, bool>(_IsProduced);
        return _IsProduced(objectType);
    }

    /// <summary>
    /// Each type contributes its manual workshop info if present, else its automatic one; the
    /// answer is true if any recipe of those lists the type among its outputs.
    /// </summary>
    [Pure] private bool _IsProduced([NotNull] ObjectType objectType) {
      return objectTypeRepo.All
        .Select(e => (AbstractWorkshopInfo)e.manualWorkshopInfo ?? e.automaticWorkshopInfo)
        .Where(e => e != null)
        .SelectMany(e => e.recipes)
        .Any(r => r != null && r.outputs.Contains(objectType));
    }

    
    private LookupGenerator<ObjectType, bool> IsMinedLookup;
    
    /// <summary>
    /// Answers by scanning the whole repo through _IsMined.
    /// </summary>
    [Pure] public bool IsMined([NotNull] ObjectType objectType) {
        if(IsMinedLookup == null)
            IsMinedLookup = new LookupGenerator<ObjectType, bool>(_IsMined);
        return _IsMined(objectType);
    }

    /// <summary>
    /// Only mineables with ShowInUI count; their MinesTo recipe string is parsed and matched
    /// against the type's name, not the object.
    /// </summary>
    [Pure] private bool _IsMined([NotNull] ObjectType objectType) {
      return objectTypeRepo.All.Any(e => e.mineableInfo != null
                                      && e.mineableInfo.ShowInUI
                                      && Util.ParseRecipeString(e.mineableInfo.MinesTo).Contains(objectType.name)
      );
    }

    private LookupGenerator<ObjectType, bool> CanBeImportedLookup;
    
    [Pure] public bool CanBeImported([NotNull] ObjectType objectType) {
        if(CanBeImportedLookup == null)
            CanBeImportedLookup = new LookupGenerator<ObjectType, bool>(_CanBeImported);
        return CanBeImportedLookup.Get(objectType);
    }

    /// <summary>
    /// Order matters: non-items and invisible types fail first, then the per-item overrides win
    /// over the tier and production tests. Example: campaign tier 2 with bonusTier 1 allows tiers
    /// up to 3; a tier-3 type that is produced but not mined still returns false.
    /// </summary>
    [Pure] private bool _CanBeImported([NotNull] ObjectType objectType) {
      if(objectType.IsItem == false)                                             return false;
      if(objectType.baseInfo.InvisibleToUser)                                    return false;
      if(objectType.itemInfo != null && objectType.itemInfo.OverrideImportFalse) return false;
      if(objectType.itemInfo != null && objectType.itemInfo.OverrideImportTrue ) return true;
      if(objectType.baseInfo.Tier > campaignProgress.Tier + bonusTier)           return false;
      if(IsProduced(objectType) && !IsMined(objectType))                         return false;
      return true;
    }
    /// <summary>
    /// How many tiers past the current campaign tier still count as reachable for import and
    /// export.
    /// </summary>
    int bonusTier = 1;

    
    private LookupGenerator<ObjectType, bool> CanBeExportedLookup;
    
    [Pure] public bool CanBeExported([NotNull] ObjectType objectType) {
        if(CanBeExportedLookup == null)
            CanBeExportedLookup = new LookupGenerator<ObjectType, bool>(_CanBeExported);
        return CanBeExportedLookup.Get(objectType);
    }

    /// <summary>
    /// Export is allowed only for produced items that are not also mined, after the same
    /// visibility, override and tier gates as import.
    /// </summary>
    [Pure] private bool _CanBeExported([NotNull] ObjectType objectType) {
      if(objectType.IsItem == false)                                             return false;
      if(objectType.baseInfo.InvisibleToUser)                                    return false;
      if(objectType.itemInfo != null && objectType.itemInfo.OverrideExportFalse) return false;
      if(objectType.itemInfo != null && objectType.itemInfo.OverrideExportTrue ) return true;
      if(objectType.baseInfo.Tier > campaignProgress.Tier + bonusTier)           return false;
      if(IsProduced(objectType) == false)                                        return false;
      if(IsMined(objectType)    == true )                                        return false;
      return true;
    }

    
    /// <summary>
    /// Keyed by type and quality together, so each quality level of a type gets its own entry.
    /// </summary>
    private LookupGenerator<(ObjectType, int), int> PriceLookup;
    
    public int Price([NotNull] ObjectType type, int typeQuality = 0) {
        if(PriceLookup == null)
            PriceLookup = new LookupGenerator<(ObjectType, int), int>(x => _Price(x.Item1, x.Item2));
        return PriceLookup.Get((type, typeQuality));
    }

    /// <summary>
    /// An OverridePrice of -1 means no override. Otherwise ingredient prices come from the public
    /// Price at quality 0, so the cost recurses through the recipe chain. Example: tier 2,
    /// ingredients summing to 10, craftingSteps 2 gives difficulty 10/4 = 2 and x = (2+2+10)/2 = 7;
    /// quality 1 then yields ceil(2 × 7) = 14.
    /// </summary>
    private int _Price([NotNull] ObjectType type, int typeQuality = 0) {
      float x = 1;

      if(type.itemInfo != null && type.itemInfo.OverridePrice != -1) {
        x = type.itemInfo.OverridePrice;
      } else {
        int tier = type.baseInfo.Tier;
        var allPaths = new List<ObjectType>();
        int craftingSteps;
        // The type itself is removed from the requirement list so it does not price itself.
        int recipeCosts = productionResolver.RequiredToProduce(type, 1, allPaths, out craftingSteps)
          .Except(new[]{type}).Where(e => e != null).Sum(type1 => Price(type1));
        int productionDifficulty = recipeCosts / 4;
        x = (float)(tier + productionDifficulty + recipeCosts) / craftingSteps;
      }

      // Each quality level doubles the base price before rounding up.
      return Mathf.CeilToInt(Mathf.Pow(2, typeQuality) * x);
    }
}
