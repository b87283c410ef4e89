/*
 * Appends DOT edges to the graph text for one tier from three sources: workshop recipes, building
 * recipes and mineable resources. Each method walks all object types of that tier and writes one
 * "source->target" line per relation. It also adds both ends to usedObjectTypes, which may collect
 * duplicates that ObjectTreeExporter removes later. Failures are rethrown with the type name.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short)63)]
public class ObjectTreeExporterUtil
{
    [JetBrains.Annotations.NotNull, Inject]
    private ObjectTypeRepo objectTypeRepo;

    [JetBrains.Annotations.NotNull, Inject]
    private RecipeUtil recipeUtil;

    public void AddWorkshopRecipies([JetBrains.Annotations.NotNull] ref string ret, [JetBrains.Annotations.NotNull] ref List<string> usedObjectTypes, [JetBrains.Annotations.NotNull] ref Dictionary<string, string> builtIn, int tier)
    {
        // Holds recipes already turned into edges, so a recipe shared by several workshops
        // produces its edges only once.
        var allRecipes = new List<Recipe>();

        foreach (var r in objectTypeRepo.All)
        {
            if (r.baseInfo.Tier != tier)
            {
                continue;
            }

            try
            {

                var awi = r.abstractWorkshopInfo;

                if (awi == null)
                {
                    continue;
                }

                foreach (var recipe in awi.recipes)
                {
                    // The workshop is listed once per recipe; duplicates are removed later.
                    usedObjectTypes.Add(r.name);

                    foreach (var o in recipe.outputs.Distinct())
                    {
                        usedObjectTypes.Add(o.name);

                        // Only a workshop with its own recipes claims an output, and only the
                        // first such workshop does, since existing keys are kept.
                        if (string.IsNullOrEmpty(awi.InheritRecipiesFrom)
                            && !builtIn.ContainsKey(o.name))
                        {
                            builtIn.Add(o.name, r.name);
                        }

                        // This skips the input edges for a recipe already seen, but the outputs
                        // and the builder above are still recorded.
                        if (allRecipes.Contains(recipe))
                        {
                            continue;
                        }
                    
                        // One edge is written per distinct input and output: a recipe with inputs
                        // A and B and output C adds A->C and B->C.
                        foreach (var i in recipe.inputs.Distinct())
                        {
                            usedObjectTypes.Add(i.name);
                            ret += i.name + "->" + o.name + "\n";
                        }
                    }

                    allRecipes.Add(recipe);
                }
                
            }
            catch (Exception e)
            {
                throw new Exception("Error exporting WorkshopRecipies for " + r.name, e);
            }
        }
    }

    public void AddConstructionRecipies([JetBrains.Annotations.NotNull] ref string ret, [JetBrains.Annotations.NotNull] ref List<string> usedObjectTypes, int tier)
    {
        foreach (var buildable in objectTypeRepo.All)
        {
            // Types hidden from the user, or of another tier, get no construction edges.
            if (buildable.InvisibleToUser || buildable.baseInfo.Tier != tier)
            {
                continue;
            }

            try
            {
                var bri = buildable.buildingRecipeInfo;

                if (bri == null)
                {
                    continue;
                }

                // Each distinct ingredient from RecipeUtil.BuiltFrom becomes an edge to the
                // buildable.
                foreach (var go in recipeUtil.BuiltFrom(bri).Distinct())
                {
                    usedObjectTypes.Add(go.name);
                    usedObjectTypes.Add(buildable.name);
                    ret += go.name + "->" + buildable.name + "\n";
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error exporting recipies for " + buildable.name, e);
            }
        }
    }

    public void AddMineableObjects([JetBrains.Annotations.NotNull] ref string ret, [JetBrains.Annotations.NotNull] ref List<string> usedObjectTypes, int tier)
    {
        foreach (var r in objectTypeRepo.All)
        {
            if (r.baseInfo.Tier != tier)
            {
                continue;
            }

            try
            {

                var mi = r.mineableInfo;

                if (mi == null)
                {
                    continue;
                }

                // Mineables hidden from the UI are left out of the graph.
                if (!mi.ShowInUI)
                {
                    continue;
                }

                // MinesTo is parsed into product names; each distinct product gets an edge from
                // the mineable info's name.
                foreach (var o in Util.ParseRecipeString(mi.MinesTo).Distinct())
                {
                    usedObjectTypes.Add(r.name);
                    usedObjectTypes.Add(o);
                    ret += mi.name + "->" + o + "\n";
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error exporting Mineable for " + r.name, e);
            }
        }
    }
}
