/*
 * Turns construction, upgrade, clearing and deconstruction jobs into hauling and building tasks
 * for player-faction actors; every other faction gets null from each task method. Each task method
 * walks its job list nearest first and returns a task for the first job it can fully plan.
 * Construct and UpgradeCarry share a pattern: reserve ingredients through RecipeUtil, overwrite
 * the job's ingredient list with them, and pick a free drop tile near the site for each one. They
 * then queue a goto, pickup, goto and drop per ingredient before the final build or upgrade
 * action. ConstructClear moves blocking items off a site, and Deconstruct sends the actor to a
 * marked object to take it down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class BehavioursConstruction
{
    [Inject] [NotNull] private TileEnumerator tileEnumerator;
    [Inject] [NotNull] private RecipeUtil recipeUtil;

    [Inject]
    [NotNull]
    [ItemNotNull]
    private List<UpgradeableBuildingCC> upgradeableBuildings;

    [Inject]
    [NotNull]
    [ItemNotNull]
    private List<ConstructionJobCC> constructionControllers;

    [Inject]
    [NotNull]
    [ItemNotNull]
    private List<DeconstructCC> deconstructionControllers;

    [Inject] [NotNull] private TaskFactory taskFactory;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    /// <summary>
    /// An actor may build where it has access, or anywhere when the object's recipe allows building
    /// outside territory; a missing recipe counts as not allowed.
    /// </summary>
    public static bool CanConstruct([NotNull] ActorCC actor, [NotNull] MonoBehaviour cc)
    {
        return actor.CanAccess(cc) || cc.GetObjectType().recipeInfo?.CanBuildOutsideTerritory == true;
    }

    [CanBeNull]
    public Task Construct([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player)
            return null;

        // Jobs whose required tool level exceeds the actor's Crafting tool level are skipped,
        // except upgrade jobs, which bypass the check. Jobs still blocked by items are left to
        // ConstructClear.
        var toolLevel = actor.workSystem.skillEvaluator.GetToolLevel("Crafting");
        foreach (var task in constructionControllers.AvailableElements()
            .Where(cc => !cc.NeedsToClearItems() && CanConstruct(actor, cc) &&
                         (toolLevel >= cc.type.RequiredToolLevel || cc.IsUpgradeJob))
            .OrderByDistanceTo(actor))
        {
            if (task == null || task.gameObject == null)
                continue;

            var requiredObjectType = task.GetObjectType();
            var canBuildOutsideTerritory = requiredObjectType.recipeInfo?.CanBuildOutsideTerritory == true;
            var reservedIngredients =
                recipeUtil.FetchIngredients(task.Ingredients(), actor, null, canBuildOutsideTerritory, actor, task);
            // A null result means the ingredients could not be reserved, so the loop tries the
            // next nearest job instead of failing.
            if (reservedIngredients == null) continue;
            if (task.ingredients == null) throw new NullReferenceException(nameof(task.ingredients));
            // The job's ingredient list is replaced by the reserved items, which the loop below
            // then hauls one by one.
            task.ingredients.Clear();
            task.ingredients.AddRange(reservedIngredients);

            var subTasks = new List<ConstructionJobCC> {task};
            // Batching: with MultiBuild 3, up to two other accessible jobs of the same type name
            // are added, giving at most three builds in one task. Each added job copies the first
            // job's ingredient list.
            if (task.type.MultiBuild > 1)
                foreach (var constructionJobCc in constructionControllers.AvailableElements().Where(actor.CanAccess)
                    .Where(e => e != null && e != task && e.type.name == task.type.name)
                    .Take(task.type.MultiBuild - 1))
                {
                    if (constructionJobCc == null) continue;
                    if (constructionJobCc.ingredients == null) throw new NullReferenceException("p.ingredients");
                    constructionJobCc.ingredients.Clear();
                    constructionJobCc.ingredients.AddRange(task.ingredients);
                    subTasks.Add(constructionJobCc);
                }

            // One drop tile per ingredient, chosen within 10 tiles of the site, excluding the
            // site's own tile and any reserved or occupied tile.
            var ingredientTiles = tileEnumerator
                .TilesAround(task.gameObject, 10)
                .Where(tile => tile != TileManager.Get(task.gameObject) &&
                               ExtGameObjectReservation.Available(tile) && tile.Free())
                .Take(task.ingredients.Count).ToList();
            var tileIndex = 0;
            var taskNew = taskFactory.Task().Init();
            taskNew.SetTexts(requiredObjectType.localizedName);
            // When too few spare tiles exist, every ingredient is dropped on the site's own tile
            // instead, so the indexing below never runs past the list.
            if (ingredientTiles.Count < task.ingredients.Count)
            {
                Debug.Log($"ingredienttiles.Count = {ingredientTiles.Count} too low, replacing");
                ingredientTiles = Enumerable.Repeat(TileManager.Get(task.gameObject), task.ingredients.Count)
                    .ToList();
            }

            // tileIndex only advances for non-null ingredients, pairing the nth real ingredient
            // with the nth drop tile.
            foreach (var ingredient in task.ingredients)
            {
                if (ingredient == null) continue;
                taskNew.actions.Add(taskFactory.Goto().Init(ingredient, false, .9f));
                taskNew.actions.Add(taskFactory.Pickup().Init(ingredient));
                var target = ingredientTiles[tileIndex];
                // The carry goto uses the object's size as its range with a floor of 2.5: size 4
                // gives 4 and size 1 gives 2.5. The final true argument is passed only on carrying
                // legs.
                taskNew.actions.Add(
                    taskFactory.Goto().Init(target, false, 300, Mathf.Max(2.5f, requiredObjectType.baseInfo.Size),
                        true));
                taskNew.actions.Add(taskFactory.Drop().Init(target, ingredient));
                tileIndex++;
            }

            // All builds come after the deliveries, so each batched site is visited once the full
            // ingredient set is on the ground.
            foreach (var subTask in subTasks)
            {
                taskNew.actions.Add(taskFactory.Goto().Init(TileManager.GetNotNull(subTask), false, 300,
                    Mathf.Max(2.5f, requiredObjectType.baseInfo.Size)));
                taskNew.actions.Add(taskFactory.Construct().Init(subTask));
            }

            return taskNew;
        }

        return null;
    }

    [CanBeNull]
    public Task UpgradeCarry([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player)
            return null;

        // Only upgrades already initiated are served, and unlike Construct there is no tool-level
        // check.
        foreach (var task in upgradeableBuildings.AvailableElements().Where(cc => cc.initiated && CanConstruct(actor, cc))
            .OrderByDistanceTo(actor))
        {
            if (task == null || task.gameObject == null)
                continue;

            var requiredObjectType = task.GetObjectType();
            var canBuildOutsideTerritory = requiredObjectType.recipeInfo?.CanBuildOutsideTerritory == true;
            // Ingredients come from parsing the type's recipe string into object types rather than
            // from the job, and are then reserved the same way as in Construct.
            var reservedIngredients = recipeUtil.FetchIngredients(
                Util.ParseRecipeString(task.type.Ingredients).Select(objectTypeRepo.Get), actor, null,
                canBuildOutsideTerritory, actor, task);
            if (reservedIngredients == null) continue;
            if (task.ingredients == null) throw new NullReferenceException(nameof(task.ingredients));
            task.ingredients.Clear();
            task.ingredients.AddRange(reservedIngredients);
            var ingredientTiles = tileEnumerator
                .TilesAround(task.gameObject, 10)
                .Where(tile => tile != TileManager.Get(task.gameObject) &&
                               ExtGameObjectReservation.Available(tile) && tile.Free())
                .Take(task.ingredients.Count).ToList();
            var tileIndex = 0;
            var taskNew = taskFactory.Task().Init();
            taskNew.SetTexts(requiredObjectType.localizedName);
            var buildRange = Mathf.Max(2.5f, requiredObjectType.baseInfo.Size);
            if (ingredientTiles.Count < task.ingredients.Count)
            {
                Debug.Log($"ingredienttiles.Count = {ingredientTiles.Count} too low, replacing");
                ingredientTiles = Enumerable.Repeat(TileManager.Get(task.gameObject), task.ingredients.Count)
                    .ToList();
            }

            foreach (var ingredient in task.ingredients)
            {
                if (ingredient == null) continue;
                taskNew.actions.Add(taskFactory.Goto().Init(ingredient, false, .9f));
                taskNew.actions.Add(taskFactory.Pickup().Init(ingredient));
                var target = ingredientTiles[tileIndex];
                // A null drop tile throws here rather than queuing a drop with no target.
                if (target == null) throw new ArgumentNullException(nameof(target));
                taskNew.actions.Add(taskFactory.Goto().Init(target, false, 300, buildRange, true));
                taskNew.actions.Add(taskFactory.Drop().Init(target, ingredient));
                tileIndex++;
            }

            // Unlike Construct, each task upgrades a single building.
            taskNew.actions.Add(taskFactory.Goto().Init(TileManager.GetNotNull(task), false, 300, buildRange));
            taskNew.actions.Add(taskFactory.UpgradeBuilding().Init(task));
            return taskNew;
        }

        return null;
    }

    [CanBeNull]
    public Task ConstructClear([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player)
            return null;

        foreach (var task in constructionControllers.AvailableElements()
            .Where(cc => cc.NeedsToClearItems() && CanConstruct(actor, cc)).OrderByDistanceTo(actor))
        {
            // Only the first available blocking item is moved per task; later calls clear the
            // rest.
            var itemToClear = task.ItemsInTheWay().AvailableElements().FirstOrDefault();
            if (itemToClear == null)
                continue;
            // If no accessible free tile exists for this item, the job is skipped and the next
            // nearest one is tried.
            var targetTile = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(itemToClear, actor);
            if (targetTile != null)
            {
                var taskNew = taskFactory.Task().Init();
                taskNew.SetTexts(itemToClear.GetObjectType().localizedName);
                taskNew.actions.Add(taskFactory.Goto().Init(itemToClear, false, .9f));
                taskNew.actions.Add(taskFactory.Pickup().Init(itemToClear));
                taskNew.actions.Add(taskFactory.Goto().Init(targetTile, false, 300, .9f, true));
                taskNew.actions.Add(taskFactory.Drop().Init(targetTile, itemToClear));
                // Clearing a site earns no experience.
                taskNew.GivesNoXP();
                return taskNew;
            }
        }

        return null;
    }

    [CanBeNull]
    public Task Deconstruct([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player)
            return null;

        foreach (var task in deconstructionControllers.AvailableElements().Where(actor.CanAccess).OrderByDistanceTo(actor))
        {
            if (task == null || task.gameObject == null)
                continue;

            var requiredObjectType = task.GetObjectType();
            // A missing object type yields size 0, so the approach range falls back to 2.5.
            var buildRange = Mathf.Max(2.5f, requiredObjectType?.baseInfo.Size ?? 0);
            return taskFactory.Task().Init(
                       taskFactory.Goto().Init(task.gameObject, false, buildRange, false),
                       taskFactory.Deconstruct().Init(task)
                   ).SetTexts(task.GetObjectType().localizedName);
        }

        return null;
    }
}
