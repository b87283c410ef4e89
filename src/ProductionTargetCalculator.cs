/*
 * Builds production targets per tier from item info. The one-argument overload maps each visible
 * item of a tier to its ProductionTargetAmount, or 0 without item info. The overload with part
 * keeps a share of the positive targets, favouring items that are cheaper to produce, and scales
 * their amounts by part.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class ProductionTargetCalculator
{
    [Inject][NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject][NotNull] private RecipeUtil recipeUtil;
    [InjectOptional][CanBeNull] private ProductionResolver productionResolver;
    [Inject][NotNull] private GlobalInfo globalInfo;

    [NotNull]
    [Pure]
    public Dictionary<ObjectType, int> GetTargetsForTier(int tier)
    {
        return objectTypeRepo.All.Where(e => e.IsItem && e.baseInfo.Tier == tier && !e.baseInfo.InvisibleToUser).ToDictionary(e => e, e => GetTarget(e));
    }

    [NotNull]
    public Dictionary<ObjectType, int> GetTargetsForTier(int tier, float part)
    {
        
        if (productionResolver == null)
        {
            throw new System.NullReferenceException(nameof(productionResolver));
        }
        
        // Items sort by ascending ProductionOrder, so cheaper items are kept first; ties go to the
        // larger target.
        var targets = GetTargetsForTier(tier).Where(e => e.Key != null && e.Value > 0).OrderBy(e => ProductionOrder(e.Key)).ThenByDescending(e => e.Value);
        // For 10 targets and part 0.5, 0.5^0.75 ≈ 0.595, so CeilToInt(5.95) = 6 targets are kept.
        var count = Mathf.CeilToInt(targets.Count()*Mathf.Pow(part, 0.75f));
        var valuemult = Mathf.Pow(part, 1f);
        // Amounts round up to a multiple of 5. A target of 33 with part 0.5 gives 16.5, then
        // CeilToInt(3.3) * 5 = 20.
        return targets.Take(count).OrderByDescending(e => e.Value).ToDictionary(e => e.Key, e => Mathf.CeilToInt(e.Value*valuemult/5)*5);
    }

    private int ProductionOrder([NotNull] ObjectType type)
    {
        var i = productionResolver?.RequiredToProduceInclWorkshop(type, new List<ObjectType>(), 1) ?? 0;
        if (type.toolInfo != null)
        {
            // Tools rank two steps earlier than their production cost alone would place them.
            i -= 2;
        }

        return i;
    }

    private int GetTarget([NotNull] ObjectType objectType)
    {
        return objectType.itemInfo?.ProductionTargetAmount ?? 0;
    }
}
