/*
 * Recipe selection that lists possible recipes, checks whether each is active or possible, and
 * toggles them.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

public interface IProductionSelection
{
    [NotNull]
    IEnumerable<Recipe> GetPossibleRecipes();

    bool IsRecipeActive(Recipe o);
    bool IsRecipePossible(Recipe o);

    void ToggleRecipe(Recipe o);
}
