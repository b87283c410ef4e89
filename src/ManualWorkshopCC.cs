/*
 * Holds the state of a workshop operated by colonists: the current recipe, its completion fraction
 * and the job list. Job lists and status checks depend on whether output stockpiles can take a
 * recipe's outputs. Warning tests conditions in a fixed order and returns the first match as a
 * flag plus a status key, falling back to the base class. Dependencies arrive either by injection
 * or through InjectFrom. The current recipe is not serialized directly: it is written to
 * _currentRecipe as JSON before serialization and rebuilt from it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace
[Serializable]
public class ManualWorkshopCC : AbstractWorkshopCC
{
    [Inject][NotNull] private RecipeUtil recipeUtil;
    [Inject] [NotNull] private FactionUtil factionUtil;
    [Inject] [NotNull] private TagRepo tagRepo;
    [Inject] [NotNull] private UnlockChecker unlockChecker;

    /// <summary>
    /// Unity does not serialize this field itself; its JSON copy in _currentRecipe is what
    /// persists.
    /// </summary>
    [NonSerialized] public Recipe currentRecipe;
    public float currentRecipeCompletion;
    /// <summary>
    /// HitAnimation steps through this enumerator to its end before it resets the scale.
    /// </summary>
    public IEnumerator waiter;
    [SerializeField] private string _currentRecipe;
    
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        // The check runs before the assignments, so a missing unlockChecker throws with none of
        // the four fields replaced.
        if (injectionFastPath.unlockChecker == null)
        {
            throw new NullReferenceException(nameof(unlockChecker));
        }

        recipeUtil = injectionFastPath.recipeUtil;
        factionUtil = injectionFastPath.factionUtil;
        tagRepo = injectionFastPath.tagRepo;
        unlockChecker = injectionFastPath.unlockChecker;
    }

    public override Recipe CurrentRecipe()
    {
        return currentRecipe;
    }

    public override float CurrentCompletion()
    {
        return currentRecipeCompletion;
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<Recipe> ActiveJobs()
    {
        // Only when the type is a ManualWorkshopInfo that requires output stockpiles are jobs
        // filtered to those whose outputs all fit. Otherwise the unfiltered job list is returned.
        return type is ManualWorkshopInfo manualWorkshopInfo && manualWorkshopInfo.RequireOutputStockpiles ? jobs.Where(OutputStockpilesCanTakeAllOutputs) : jobs;
    }

    public override (bool, string) Warning()
    {
        // Unity's overloaded null check also catches a destroyed component, which gets a warning
        // with a placeholder key.
        if (this == null || gameObject == null)
        {
            return (true, "?");
        }
        
        if (jobs == null)
        {
            throw new NullReferenceException(nameof(jobs));
        }
        
        if (outputStockpiles == null)
        {
            throw new NullReferenceException(nameof(outputStockpiles));
        }
        
        // Busy is the one status returned with a false flag, so it is reported without counting as
        // a warning.
        if (!gameObject.Available() || !this.Available())
        {
            return (false, "Workshop.Status.Busy");
        }

        if (!jobs.Any())
        {
            return (true, "Workshop.Status.NoProduct");
        }
        
        // A required output stockpile counts only if it is non-null and has at least one tile.
        if (type is ManualWorkshopInfo { RequireOutputStockpiles: true } && outputStockpiles.Count(sp => sp != null && sp.GetTiles().Any()) == 0)
        {
            return (true, "Workshop.Status.NoOutput");
        }

        // This also applies when the type is not a ManualWorkshopInfo at all; only a
        // ManualWorkshopInfo with RequireOutputStockpiles off skips the per-product check.
        if (type is not ManualWorkshopInfo m || m.RequireOutputStockpiles)
        {
            if (jobs.Any(j => !OutputStockpilesAcceptAllOutputs(j)))
            {
                return (true, "Workshop.Status.NoOutputForProduct");
            }
        }

        // At least one player actor must have the Crafting task priority enabled and be able to
        // reach this workshop.
        if (!factionUtil.All(Faction.Player).Any(ac => ac != null && ac.workSystem.preference.GetTaskPriority("Crafting") && ac.CanAccess(this)))
        {
            return (true, "Workshop.Status.NoSettler");
        }
        
        // The per-recipe input check runs only when some valid input stockpile exists. It then
        // fails on the first job input that no input stockpile's type filter accepts.
        if (inputStockpiles.AnyValid())
        {
            foreach (Recipe j in jobs)
            {
                if (j.inputs.Any(i => inputStockpiles.None(ist => ist != null && ist.GetTypeFilter().AcceptsType(i))))
                {
                    return (true, "Workshop.Status.NoInputStockpileForRecipe");
                }
            }
        }

        return base.Warning();
    }

    public bool OutputStockpilesCanTakeAllOutputs([NotNull] Recipe j)
    {
        // Each output may be covered by a different stockpile. For outputs [A, B], A can fit in
        // one stockpile and B in another and the result is still true.
        return j.outputs.All(o => outputStockpiles.Any(sp => sp != null && sp.GetTiles().Any() && sp.CanTakeMoreOf(o, false)));
    }

    /// <summary>
    /// Returns false as soon as any input of any job has no entry in tagRepo.AllByType; with no
    /// jobs it returns true.
    /// </summary>
    private bool IngredientsExist()
    {
        foreach (Recipe j in jobs)
        {
            foreach (ObjectType r in j.inputs)
            {
                if (!tagRepo.AllByType(r).Any())
                    return false;
            }
        }

        return true;
    }

    public IEnumerator HitAnimation()
    {
        // Advances waiter once per frame until it finishes, then restores unit scale unless the
        // component was destroyed meanwhile.
        while (waiter != null && waiter.MoveNext())
        {
            yield return null;
        }

        if (this == null || transform == null)
            yield break;

        transform.localScale = Vector3.one;
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        // A null recipe stores null, which OnAfterDeserialize skips, leaving currentRecipe
        // unchanged.
        _currentRecipe = currentRecipe != null ? JsonUtility.ToJson(currentRecipe) : null;
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        
        // A null or empty string leaves currentRecipe as it was.
        if (!string.IsNullOrEmpty(_currentRecipe))
        {
            currentRecipe = JsonUtility.FromJson<Recipe>(_currentRecipe);
        }
    }
}
