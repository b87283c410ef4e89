/*
 * Turns recipe ingredient types into concrete game objects and checks whether a set of ingredient
 * types can be met. BuiltFrom parses a recipe's ingredient string into ObjectType instances
 * through ObjectTypeRepo and caches the result per recipe, and BuiltFromLocalized formats that
 * list for display. FetchIngredients and MissingIngredient walk the requested types in order,
 * taking candidates either from given stockpiles or from TagRepo's per-type lists, and skip
 * objects already picked so one object is not used for two slots. GetIngredientsForMultipleRecipes
 * builds on FetchIngredients, while FetchIngredientsIT applies the same pick-distinct-per-slot
 * rule to items lying on given tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Bind]
public class RecipeUtil {
    [NotNull] private TagRepo tagRepo;
    [NotNull] private ObjectTypeRepo objectTypeRepo;

    /// <summary>
    /// Filled lazily by BuiltFrom and never cleared here. Each stored value is an unmaterialized
    /// Select, so objectTypeRepo.Get runs again every time it is enumerated.
    /// </summary>
    [NotNull]
    private Dictionary<BuildingRecipeInfo, IEnumerable<ObjectType>>
        bufferedRecipes = new Dictionary<BuildingRecipeInfo, IEnumerable<ObjectType>>();

    public RecipeUtil([NotNull] TagRepo tagRepo, [NotNull] ObjectTypeRepo objectTypeRepo) {
        this.tagRepo        = tagRepo;
        this.objectTypeRepo = objectTypeRepo;
    }

    /// <summary>
    /// Repeats the input list count times, fills every slot with one FetchIngredients call, then
    /// splits the flat result into count groups of inputs.Count objects. For example, inputs [a, b]
    /// with count 2 request a, b, a, b and come back as [[a1, b1], [a2, b2]]. Returns null if any
    /// slot cannot be filled.
    /// </summary>
    [CanBeNull]
    public List<List<GameObject>> GetIngredientsForMultipleRecipes([NotNull] List<string> inputs, int count) {
        var inputObjects = new List<ObjectType>();
        for (var i = 0; i < count; i++) {
            inputObjects.AddRange(inputs.Select(objectTypeRepo.Get));
        }

        // The positional arguments are actor null, stockpiles null and ignoreAccess false, so
        // candidates come from TagRepo with no actor access check.
        var availableObjects = FetchIngredients(inputObjects, null, null, false);
        if (availableObjects == null) return null;
        var ret = new List<List<GameObject>>();
        for (var i = 0; i < count; i++) {
            var thisRecipeResource = new List<GameObject>();
            ret.Add(thisRecipeResource);
            for (var j = 0; j < inputs.Count(); j++) {
                // FetchIngredients returns objects in request order, so taking from the front
                // gives each group its inputs in the order listed.
                var element = availableObjects.First();
                availableObjects.Remove(element);
                thisRecipeResource.Add(element);
            }
        }

        return ret;
    }

    /// <summary>
    /// A recipe whose Ingredients is null maps to an empty list. Later calls for the same recipe
    /// reuse the cached sequence.
    /// </summary>
    [NotNull]
    [ItemNotNull]
    public IEnumerable<ObjectType> BuiltFrom([NotNull] BuildingRecipeInfo ri) {
        if (ri == null) throw new ArgumentNullException(nameof(ri));
        if (!bufferedRecipes.ContainsKey(ri)) {
            var ret = ri.Ingredients?.ParseRecipeString().Select(objectTypeRepo.Get)
                      ?? new List<ObjectType>();
            bufferedRecipes.Add(ri, ret);
        }

        return bufferedRecipes[ri].NN("Null recipe in lib");
    }

    /// <summary>
    /// Produces one entry per distinct ingredient type, giving its name, its localized name and how
    /// often it occurs in the recipe. For example, plank, plank, nail yields counts 2 and 1.
    /// </summary>
    [NotNull]
    public string BuiltFromLocalized([NotNull] BuildingRecipeInfo ri) {
        if (ri == null) throw new ArgumentNullException(nameof(ri));
        return BuiltFrom(ri)
               .Distinct()
               .Where(e => e != null)
               .Select(type => $"  #{type.name}# {type.localizedName} ({BuiltFrom(ri).Count(j => j == type)})")
               .Cat("\n");
    }

    /// <summary>
    /// With stockpiles, candidates are the provided items that are available, have meta and match
    /// the type. Without stockpiles, candidates are all available objects of the type from TagRepo
    /// and, when an actor is given, only those it can access. In the stockpile branch the actor is
    /// not checked per item, because callers filter the containers first.
    /// </summary>
    [NotNull]
    [ItemNotNull]
    private IEnumerable<GameObject> AvailableIngredients([NotNull] ObjectType input,
                                                         [CanBeNull] IEnumerable<IGoodContainer> stockpiles,
                                                         [CanBeNull] ActorCC actor) =>
        stockpiles != null
            ? from sp in stockpiles
              where sp != null
              from i in sp.ProvidedItems()
              where i != null && i.Available() && i.HasMeta() && (i.GetObjectType() == input)
              select i
            : from i in tagRepo.AllByType(input) where i.Available() && (!actor || actor.CanAccess(i)) select i;

    /// <summary>
    /// Reserves one distinct available object per input in order. It returns the first type with
    /// nothing left, or null when every input can be met. For example, [stone, stone] with only one
    /// stone returns stone, because the second pass finds only the object already in ret.
    /// </summary>
    [CanBeNull]
    public ObjectType MissingIngredient([NotNull] [ItemNotNull] IEnumerable<ObjectType> inputs,
                                        [CanBeNull] ActorCC                             actor        = null,
                                        [CanBeNull] IEnumerable<IGoodContainer>         stockpiles   = null,
                                        bool                                            ignoreAccess = false) {
        // Unless ignoreAccess is set, keeps only the containers whose first tile the actor can
        // access. With no actor, every non-null container passes.
        var useableStockpiles = ignoreAccess
                                    ? stockpiles
                                    : stockpiles?.Where(s => !actor || s != null && actor.CanAccess(s.GetTiles().First()))
                                                .ToList();

        var ret = new List<GameObject>();
        foreach (var input in inputs) {
            var toAdd = AvailableIngredients(input, useableStockpiles, actor).FirstOrDefault(i => !ret.Contains(i));
            if (toAdd.IsNull()) return input;
            ret.Add(toAdd);
        }

        return null;
    }

    /// <summary>
    /// Returns the chosen objects in request order, or null as soon as one type cannot be filled.
    /// Null inputs yield an empty list. The first pick is taken nearest to firstPosition and later
    /// picks nearest to subsequentPosition, each ordered by Dist2 when the position is given.
    /// </summary>
    [CanBeNull]
    [ItemNotNull]
    public List<GameObject> FetchIngredients([CanBeNull]  IEnumerable<ObjectType>     inputs,
                                             [CanBeNull]  ActorCC                     actor        = null,
                                             [CanBeNull]  IEnumerable<IGoodContainer> stockpiles   = null,
                                             bool                                     ignoreAccess = false,
                                             [CanBeNull]  Component                   firstPosition = null,
                                             [CanBeNull]  Component                   subsequentPosition = null) {
        var inputObjects = new List<GameObject>();
        if (inputs != null) {
            var first = true;
            // An empty stockpile collection is treated as none, so the search falls back to
            // TagRepo's lists instead of finding nothing for every type.
            if (stockpiles != null && !stockpiles.Any()) stockpiles = null;

            var useableStockpiles = ignoreAccess
                                        ? stockpiles
                                        : stockpiles?
                                         .Where(s => !actor || s != null
                                                            && actor.CanAccess(s.GetTiles().FirstOrDefault()))
                                         .ToList();

            foreach (var input in inputs.NotNull()) {
                var availableIngredientsFiltered
                    = AvailableIngredients(input, useableStockpiles, actor).Except(inputObjects);
                if (!availableIngredientsFiltered.Any()) return null;
                if (first) {
                    if (firstPosition != null) {
                        availableIngredientsFiltered =
                            availableIngredientsFiltered.OrderBy(e => e.Dist2(firstPosition));
                    }
                }
                else {
                    if (subsequentPosition != null) {
                        availableIngredientsFiltered =
                            availableIngredientsFiltered.OrderBy(e => e.Dist2(subsequentPosition));
                    }
                }

                if (availableIngredientsFiltered == null || !availableIngredientsFiltered.Any()) return null;

                var toAdd = availableIngredientsFiltered.FirstOrDefault();

                if (toAdd.IsNull()) return null;
                inputObjects.Add(toAdd);
                // After the first pick, ordering switches to subsequentPosition.
                first = false;
            }
        }

        return inputObjects;
    }

    /// <summary>
    /// Picks one distinct object per input type from items on InputTiles, scanning the tiles in
    /// list order. Items reserved by usingEntity also qualify, so a caller can collect the items it
    /// reserved. Returns null if any type has no match.
    /// </summary>
    [CanBeNull]
    public List<GameObject>
        FetchIngredientsIT([NotNull] IEnumerable<ObjectType> inputs, [NotNull] List<Vector3> InputTiles, object usingEntity = null) {
        if (inputs == null) throw new ArgumentNullException(nameof(inputs));
        if (InputTiles == null) throw new ArgumentNullException(nameof(InputTiles));
        var ret = new List<GameObject>();
        foreach (var input in inputs) {
            var go = (from tile in InputTiles
                      from t    in TileManager.GetNotNull(tile).itemsOnTile
                      where t != null && (t.Available() || t.ReservedBy() == usingEntity)
                      where t.GetObjectType() == input
                      where !ret.Contains(t)
                      select t).FirstOrDefault();
            // Unity's object truth test also treats destroyed objects as missing.
            if (!go) return null;
            ret.Add(go);
        }

        return ret;
    }
}
