/*
 * Holds the data for a workshop type: input and output spot offsets, box-spawning and animation
 * flags, and the recipes it can make. Recipes are fetched lazily from a repository and cached, and
 * producedHere turns their outputs into a text list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Documentation("Abstract, use ManualWorkshopInfo or AutomaticWorkshopInfo instead.")]
public abstract partial class AbstractWorkshopInfo : BuildingInfo
{
    [Documentation("Spawn boxes at input places?")]
    public bool SpawnInputBoxes;

    [Documentation("Spawn boxes at output places?")]
    public bool SpawnOutputBoxes;

    [Documentation("List of workshops from which recipes are inherited.")]
    public string InheritRecipiesFrom;

    [Documentation("Animation during production. " +
                   "0 = Frame is selected according to production progress. " +
                   "1 = Frame is cycled every time the colonist hits the workshop.")]
    public int AnimationMode;

    [Inject] [NotNull] private LazyInject<WorkshopRecipeRepository> recipieRepo;
    private Recipe[] _recipes;

    [NotNull]
    [Documentation("Where are input goods placed. (Must be round relative tile position)")]
    public Vector3[] InputSpots = new Vector3[0];

    [NotNull]
    [Documentation("Where are output goods created. (Must be a round relative tile position)")]
    public Vector3[] OutputSpots = new Vector3[0];

    [Documentation("Decrease object scale when hit")]
    public bool HitAnimation = true;

    [ItemNotNull]
    [NotNull]
    public IEnumerable<Recipe> recipes
    {
        // Loaded once on first read: recipes without outputs are dropped and the rest are sorted
        // by their first output. Any failure is logged and an empty array is cached, so the lookup
        // is never retried.
        get
        {
            if (_recipes == null)
            {
                WorkshopRecipeRepository workshopRecipeRepository = recipieRepo.Value;
                try
                {
                    if (workshopRecipeRepository == null)
                        throw new NullReferenceException(nameof(workshopRecipeRepository));
                    _recipes = workshopRecipeRepository
                              .RecipiesForWorkshop(this)
                              .Where(r => r.outputs != null)
                              .OrderBy(r => r.outputs[0])
                              .ToArray();
                }
                catch (Exception e)
                {
                    Debug.LogException(new Exception("Error getting recipes for "+name, e));
                    _recipes = new Recipe[0];
                }
            }

            return _recipes;
        }
    }

    /// <summary>
    /// Lowercases and comma-splits the recipe's workshop list, then accepts the recipe if this
    /// workshop's lowercased name appears in it or the inheritance check passes.
    /// </summary>
    public bool CanProduceRecipie([NotNull] WorkshopRecipeInfo recipie)
    {
        if (recipie == null) throw new ArgumentNullException(nameof(recipie));
        string[] recipieWorkshops = recipie.Workshops.ToLower().CommaSplit();
        return CanProduceRecipieDirect(recipieWorkshops) || CanProduceRecipieViaInheritance(recipieWorkshops);
    }

    private bool CanProduceRecipieDirect([NotNull] string[] recipieWorkshops)
    {
        if (recipieWorkshops == null) throw new ArgumentNullException(nameof(recipieWorkshops));
        return recipieWorkshops.Contains(name.ToLower());
    }

    [NotNull]
    public IEnumerable<ObjectType> PossibleOutputs
        => recipes.SelectMany(r => r.outputs);

    /// <summary>
    /// Produces one line per distinct output: two spaces, the name between # signs, then the
    /// localized name, joined by newlines. Null outputs are skipped.
    /// </summary>
    public string producedHere
        => PossibleOutputs
          .Where(e => e != null)
          .Select(o => "  #"+o.name+"# "+o.localizedName)
          .Distinct()
          .Cat("\n");
}
