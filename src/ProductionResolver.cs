/*
 * Estimates how much production an object type costs by walking recipes backward through their
 * inputs. RequiredToProduce expands the first recipe that yields the type into a flat list: the
 * type itself, then each ingredient's expansion, with raw types repeated by count.
 * RequiredToProduceInclWorkshop adds the cost of the building ingredients for the workshop that
 * makes the type, and for the type itself, recursing until a depth limit.
 * StepsRequiredToProduceOnTier counts how many entries of the expansion belong to one tier.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 13, false)]
public class ProductionResolver
{
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject][NotNull] private CampaignProgress campaignProgress; 
    
    public int RequiredToProduceInclWorkshop([NotNull] ObjectType type, [NotNull] List<ObjectType> history, int maxdepth=3)
    {
        
        // The base cost is the length of the expansion for one unit.
        var requiredToProduce = RequiredToProduce(type, 1, new List<ObjectType>(), out _).Count;
        // With the default of 3, calls at depths 3 down to 0 expand further, and a call at -1
        // returns only the base cost.
        if (maxdepth < 0)
        {
            return requiredToProduce;
        }
        // Only types unlocked at the current campaign tier are searched. For each type the manual
        // workshop info is preferred over the automatic one, and the first whose recipes produce
        // the type wins.
        var workshopInfo = objectTypeRepo.All.Where(e => e.baseInfo.Tier <= campaignProgress.Tier).Select(e => (AbstractWorkshopInfo)e.manualWorkshopInfo ?? (AbstractWorkshopInfo)e.automaticWorkshopInfo).FirstOrDefault(e => e != null && e.recipes.Any(r => r.outputs.Contains(type)));
        if (workshopInfo != null)
        {
            var workshop = objectTypeRepo.Get(workshopInfo.name);
            if (workshop.recipeInfo != null)
            {
                // history holds the workshops and building types on the current path, so a
                // workshop already being costed is not expanded again, which stops cycles.
                if (!history.Contains(workshop))
                {
                    var ingredients = Util.ParseRecipeString(workshop.recipeInfo.Ingredients)
                        .Select(objectTypeRepo.Get);
                    foreach (var ingredient in ingredients)
                    {
                        if (ingredient != null)
                        {
                            requiredToProduce += RequiredToProduceInclWorkshop(ingredient, history.Concat(new[]{workshop}).ToList(), maxdepth - 1);
                        }
                    }
                }
            }
        }

        // The type's own building ingredients are added whether or not a workshop was found.
        if (type.buildingRecipeInfo != null)
        {
            var buildingIngredients = Util.ParseRecipeString(type.buildingRecipeInfo.Ingredients)
                .Select(objectTypeRepo.Get);
            foreach (var ingredient in buildingIngredients)
            {
                if (ingredient != null)
                {
                    requiredToProduce += RequiredToProduceInclWorkshop(ingredient, history.Concat(new[]{type}).ToList(), maxdepth - 1);
                }
            }
        }
        return requiredToProduce;
    }

    [NotNull]
    public List<ObjectType> RequiredToProduce([NotNull] ObjectType type, int count, [NotNull] List<ObjectType> history, out int CountPerRecipe)
    {
        // CountPerRecipe stays 1 when no recipe is found or the type repeats on the path.
        CountPerRecipe = 1;
        // A type already on the path contributes nothing, which breaks recipe cycles.
        if (history.Contains(type))
        {
            return new List<ObjectType>();
        }

        history.Add(type);
        // Unlike the workshop search, this search ignores tier and takes the first recipe in
        // repository order whose outputs contain the type.
        var recipe = objectTypeRepo.All.Select(e => (AbstractWorkshopInfo)e.manualWorkshopInfo ?? (AbstractWorkshopInfo)e.automaticWorkshopInfo).Where(e => e != null).SelectMany(e => e.recipes).FirstOrDefault(r => r != null && r.outputs.Contains(type));
        if (recipe != null)
        {
            // Output entries are compared by reference. With outputs [Plank, Plank],
            // CountPerRecipe is 2 and c is 0.5, so a count of 3 asks each ingredient for
            // CeilToInt(1.5) = 2.
            CountPerRecipe = recipe.outputs.Count(o => (object)o == (object)type);
            var c = 1f / CountPerRecipe;
            // A produced type appears once, however large count is.
            var result = new List<ObjectType> {type};
            foreach (var ingredient in recipe.inputs)
            {
                
                // Each ingredient gets a copy of the history, so only the current path blocks
                // repeats. The ingredient's own yield is discarded, so every ingredient uses the
                // same count.
                result.AddRange(RequiredToProduce(ingredient, Mathf.CeilToInt(count*c), history.ToList(), out _));
            }

            return result;
        }

        // A type with no recipe is a raw resource and is repeated count times; a count of zero or
        // less gives an empty list.
        var result2 = new List<ObjectType>();
        for (var i = 0; i < count; i++)
        {
            result2.Add(type);
        }

        return result2;
    }

    public int StepsRequiredToProduceOnTier([NotNull] ObjectType type, int tier)
    {
        
        // The expansion is for one unit, and null entries are not counted.
        return RequiredToProduce(type, 1, new List<ObjectType>(), out _).Count(t => t != null && t.baseInfo.Tier == tier);
    }
}
