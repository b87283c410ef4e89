/*
 * Builds work tasks for actors from the production buildings: mining jobs, manual workshops, power
 * generators, recycling workshops and automatic workshops. Each public method scans its injected
 * component list and filters for elements the actor may access. It returns a task for the first
 * match, or null when none fits. Tasks are built from fresh actions made by the TaskFactory,
 * usually a Goto followed by an action on the target. Produce keeps a job order per workshop in
 * bufferedWorkshopJobs, built the first time it is needed and dropped whenever a ProductionChanged
 * signal arrives. Produce also reserves output tiles before it returns its task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

/*
 * This file contains behaviour code for workshops and such.
 */

[Bind(Bind.From.New, Bind.As.Single)]
public class BehavioursProduction {

    [NotNull] [Inject] private RecipeUtil recipeUtil;

    /// <summary>
    /// Component lists injected by Zenject; each public task method below walks one of them on
    /// every call, so filtering and ordering are redone per query.
    /// </summary>
    [NotNull] [Inject] private List<AutomaticWorkshopCC> automaticWorkshops;
    [NotNull] [Inject] private List<ManualWorkshopCC> manualWorkshops;
    [NotNull] [Inject] private List<MiningJobCC> miningJobs;
    [NotNull] [Inject] private List<RecyclingWorkshopCC> recyclingWorkshops;
    [NotNull] [Inject] private List<PowerGeneratorCC> powerGenerators;

    [NotNull] [Inject] private TaskFactory taskFactory;
    [NotNull] [Inject] private TileEnumerator tileEnumerator;
    [NotNull] [Inject] private TagRepo tagRepo;
    [NotNull] [Inject] private SignalBus signalBus;

    [Inject]
    private void Init() {
        // A toggled recipe drops the cached job lists, so the next visit orders the active recipes anew.
        signalBus.Subscribe<Signal.ProductionChanged>(bufferedWorkshopJobs.Clear);
    }

    /// <summary>
    /// Returns a Goto-then-Mine task for the nearest reachable, accessible mining job whose tool
    /// requirement the actor meets. The actor's level is the higher of its level for the job's
    /// required tool type and its Mining level; for example, required level 3 with tool level 2 and
    /// Mining level 3 passes. Non-player actors get null.
    /// </summary>
    [CanBeNull]
    public Task Mine([NotNull] ActorCC actor) {
        if (actor.faction != Faction.Player) {
            return null;
        }

        foreach (MiningJobCC mj in miningJobs.AvailableElements()
            .Where(CanReachMiningJob)
            .Where(mj => mj != null && Math.Max(actor.workSystem.skillEvaluator.GetToolLevel(mj.type.RequiredToolType), actor.workSystem.skillEvaluator.GetToolLevel("Mining")) >= mj.type.RequiredToolLevel)
            .Where(mj => actor.CanAccess(mj))
            .OrderByDistanceTo(actor)) {
            if(mj == null) {
                throw new NullReferenceException("mj");
            }
            Vector3 target = mj.SafePosition();

            // A job without meta is logged and skipped, not treated as fatal, so the next-nearest
            // job is tried.
            if (mj.gameObject.HasMeta() == false) {
                Debug.LogException(new Exception($"No meta for {mj}"));
                continue;
            }

            //backup the pristine value before modification
            ObjectType objectType = mj.GetObjectType();
            
            //calc offset
            float size = 0.125f;
            // The offset distance is 0.125 plus a quarter of the collider's x plus z bounds, which
            // is half their average; a 1 by 1 collider gives 0.125 + 0.5 = 0.625, and without a
            // BoxCollider it stays 0.125.
            BoxCollider boxCollider = mj.GetComponent<BoxCollider>();
            if (boxCollider != null) {
                size += (boxCollider.bounds.size.x + boxCollider.bounds.size.z) / 4;    // average of x and z of the size
            }

            // Moves the Goto target from the job's position toward the actor by that distance, so
            // the Goto aims at a point on the actor's side rather than at the job's own position.
            target += (actor.SafePosition() - target).normalized * size;

            //We are going to modify the task visually in order to work with the virtual-tile mode of
            //mining jobs. I cannot see at a glance the reason for this virtual-tile mode.
            //The issue is that this virtual tile mode can collide beneath walls, so this is why the task is modified.
            Task task = taskFactory.Task().Init(
                taskFactory.Goto().Init(target),
                taskFactory.Mine().Init(mj)
            );

            task.SetTexts(objectType.localizedName);
            task.SetExperienceFactorTier(mj.GetObjectType().baseInfo.Tier);
            return task;
        }

        return null;
    }

    [Pure]
    [ContractAnnotation("null => false")]
    public static bool CanReachMiningJob([CanBeNull] Component arg) {
        return arg != null && CanReachMiningJob(arg.gameObject);
    }

    [Pure]
    [ContractAnnotation("null => false")]
    public static bool CanReachMiningJob([CanBeNull] GameObject arg) {
        if (arg == null) {
            return false;
        }

        return CanReach(arg, -1, 0)
            || CanReach(arg, 1, 0)
            || CanReach(arg, 0, -1)
            || CanReach(arg, 0, 1);
    }

    /// <summary>
    /// Looks up the tile TileManager.Get returns for the object at offset (dx, dy); a missing tile
    /// counts as unreachable, the same as a non-walkable one.
    /// </summary>
    private static bool CanReach([NotNull] GameObject arg, int dx, int dy) {
        float dxmod = dx;
        float dymod = dy;
        Tile tile = TileManager.Get(arg, dxmod, dymod);
        if (tile == null || !tile.IsWalkable()) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns a production task for the first workshop job that has its ingredients and a place
    /// for its outputs. Workshops with negative priority are excluded, and the rest are tried in
    /// ascending priority; within a workshop, jobs are tried in their cached order. Non-player
    /// actors get null.
    /// </summary>
    [CanBeNull]
    public Task Produce([NotNull] ActorCC actor) {
        if (actor.faction != Faction.Player) {
            return null;
        }

        foreach(ManualWorkshopCC workshop in manualWorkshops.Where(w => w != null && w.Available() && w.enabled && actor.CanAccess(w) && w.GetPriority() >= 0).OrderBy(w => w.GetPriority())) {
            List<Recipe> jobslist;
            //find the cached jobs for this workshop or create
            if (bufferedWorkshopJobs.ContainsKey(workshop)) {
                jobslist = bufferedWorkshopJobs[workshop];
            } else {
                // The job order is built on the first visit to a workshop and reused until a
                // recipe is toggled (Signal.ProductionChanged). Jobs sort ascending by the best
                // output-stockpile priority, then by the current stock of the first output.
                // Recipes without outputs sort last.
                jobslist = workshop.ActiveJobs().OrderBy(job => WorkshopJobOrder(workshop, job)).ThenBy(ItemCount).ToList();
                bufferedWorkshopJobs.Add(workshop, jobslist);
            }

            foreach (Recipe job in jobslist) {

                List<Tile> outputplaces = workshop.outputStockpiles.FreeTiles(job.outputs);

                ManualWorkshopInfo info = workshop.type as ManualWorkshopInfo;
                // FreeTiles returning null means no output tiles were offered. With
                // RequireOutputStockpiles set, the job is skipped; otherwise the workshop's own
                // tile becomes the single output place.
                if (outputplaces == null && info?.RequireOutputStockpiles == true) {
                    // skip this if requiring output stockpiles
                    continue;
                }
                if (outputplaces == null) {
                    // if we're not requiring output stockpiles try to run into machine
                    outputplaces = new List<Tile> {workshop.GetTile()};
                }

                List<GameObject> ingredients = recipeUtil.FetchIngredients(job.inputs, actor, workshop.inputStockpiles, false, actor, workshop);
                // On null the next job is tried, and nothing has been reserved yet at this point.
                if (ingredients == null) continue;// matching object is null
                // Each chosen tile's reservationCount goes up by one only after the ingredients
                // were found, so a skipped job leaves no reservations behind.
                foreach (Tile freetile in outputplaces) {
                    freetile.reservationCount++;
                }
                return CreateProductionTask(workshop, job, outputplaces, ingredients)?
                    .SetTexts(job.outputs[0]?.localizedName, workshop.GetObjectType().localizedName).SetExperienceFactorTier(job.outputs[0].baseInfo.Tier);

            }

        }
        return null;
    }

    /// <summary>
    /// Secondary sort key: the current stock of the first output according to tagRepo, so among
    /// equal stockpile priorities the product with less stock comes first. The Int32.MaxValue
    /// fallback places a recipe behind every counted recipe with the same first key.
    /// </summary>
    private int ItemCount([NotNull] Recipe j) {
        if (j.outputs.Any()) {
            return tagRepo.CountItems(j.outputs[0]);
        }
        return Int32.MaxValue;
    }

    /// <summary>
    /// Primary sort key: the highest priority among output stockpiles that can take more of the
    /// first output and have non-negative priority. It is 0 when nothing qualifies or an argument
    /// is null. Example: stockpiles at 2 and 5 that both accept the item give 5, so a job whose
    /// best is 2 sorts before it.
    /// </summary>
    private static int WorkshopJobOrder([CanBeNull] ManualWorkshopCC workshop, [CanBeNull] Recipe job) {
        if (workshop == null || job == null) return 0;
        if (job.outputs.Length == 0) return 0;
        ObjectType type = job.outputs[0];
        if (type == null) return 0;

        IEnumerable<IGoodContainer> suitableSources = workshop.outputStockpiles.Where(s => s != null && s.CanTakeMoreOf(type) && s.GetPriority() >= 0);
        if (!suitableSources.Any())
            return 0;

        return suitableSources.Max(s => s.GetPriority());
    }

    [CanBeNull]
    private Task CreateProductionTask([NotNull] ManualWorkshopCC workshop, [NotNull] Recipe job, [NotNull] List<Tile> outputplaces,
        [NotNull] [ItemNotNull] List<GameObject> ingredients) {
        Task task = taskFactory.Task().Init();

        int i = 0;
        Vector3[] inputspots = workshop.InputSpots();
        foreach (GameObject _item in ingredients) {
            task.actions.Add(taskFactory.Goto().Init(_item));
            task.actions.Add(taskFactory.Pickup().Init(_item));
            Vector3 inputspot = inputspots[i % inputspots.Length];
            // The walk targets the nearest valid position to the spot, while the drop still places
            // the item at the exact spot.
            task.actions.Add(taskFactory.Goto().Init(inputspot.NearestValidPosition()));
            task.actions.Add(taskFactory.Drop().Init(TileManager.GetNotNull(inputspot), _item, _exactPosition: inputspot));
            i++;
        }

        task.actions.Add(taskFactory.Goto().Init(workshop.GetInteractionSpotGlobal(0), workshop.GetInteractionRotationGlobal(0), true));
        task.actions.Add(taskFactory.Produce().Init(workshop, job, ingredients, outputplaces));
        return task;
    }
    
    /// <summary>
    /// Returns a Goto-and-Power task for the first available, enabled, accessible generator in list
    /// order, not by distance.
    /// </summary>
    [CanBeNull]
    public Task Power([NotNull] ActorCC actor) {
        foreach (PowerGeneratorCC pg in powerGenerators.AvailableElements().AvailableElements().Where(w => w.enabled && actor.CanAccess(w))) {
            return taskFactory.Task().Init(
                taskFactory.Goto().Init(pg.GetInteractionSpotGlobal(0), pg.GetInteractionRotationGlobal(0), true),
                taskFactory.Power().Init(pg)
            );
        }
        return null;
    }

    /// <summary>
    /// Picks the nearest enabled, accessible recycling workshop that has an item to recycle and
    /// room for the results. The actor carries the item there, drops it on the workshop's tile, and
    /// recycles it.
    /// </summary>
    [CanBeNull]
    public Task Recycle([NotNull] ActorCC actor) {
        if (actor.faction != Faction.Player) {
            return null;
        }

        foreach (RecyclingWorkshopCC rw in recyclingWorkshops.AvailableElements().Where(w => w.enabled && actor.CanAccess(w)).OrderByDistanceTo(actor)) {
            if (rw == null || rw.gameObject == null) continue;
            (GameObject, Recipe) tuple = rw.GetItemToRecycle();
            if(tuple.Item1 == null) continue;

            // Recycling reverses the recipe: its inputs are the results, so free output tiles are
            // needed for all of them before a task is made.
            ObjectType[] results = tuple.Item2.inputs.ToArray();
            List<Tile> resultSpots = rw.outputStockpiles.FreeTiles(results);
            if (resultSpots == null) continue;

            return taskFactory.Task().Init(
                taskFactory.Goto().Init(tuple.Item1),
                taskFactory.Pickup().Init(tuple.Item1),
                taskFactory.Goto().Init(rw.gameObject),
                taskFactory.Drop().Init(TileManager.GetNotNull(rw), tuple.Item1),
                taskFactory.Recycle().Init(rw, tuple.Item1, resultSpots)
            ).SetExperienceFactorTier(tuple.Item1.GetObjectType().baseInfo.Tier);
        }

        return null;
    }

    /// <summary>
    /// Clears items standing in an automatic workshop's way. For the nearest workshop that has any,
    /// each item is carried to its own nearby free tile.
    /// </summary>
    [CanBeNull]
    public Task AutoWorkshopClear([NotNull] ActorCC actor) {
        if (actor.faction != Faction.Player) {
            return null;
        }

        foreach (AutomaticWorkshopCC workshop in automaticWorkshops.Where(cc => cc != null).OrderByDistanceTo(actor)) {
            //free all globally
            foreach (GameObject element in workshop.ItemsInTheWay()) {
                // Items the workshop itself reserved are freed first, so they can pass the
                // AvailableElements filter below.
                if (element != null && element.ReservedBy() == workshop) {
                    workshop.Free(element);
                }
            }

            List<GameObject> workshopItemsInWay = workshop.ItemsInTheWay().AvailableElements().ToList();
            if (!workshopItemsInWay.Any()) continue;

            List<Tile> tiles = tileEnumerator.NearestAccessibleFreeSolidUnreservedTiles(workshop.gameObject, actor, workshopItemsInWay.Count()).ToList();
            // Each item needs its own tile: with 3 items and only 2 tiles found, this workshop is
            // skipped and the next one is tried.
            if (tiles.Count() < workshopItemsInWay.Count()) continue;

            Task task = taskFactory.Task();
            // Item i goes to tile i. Here the task is built with Add chaining instead of Init.
            for (int i = 0; i < workshopItemsInWay.Count; i++) {
                GameObject itemInWay = workshopItemsInWay[i];
                Tile tile = tiles[i];
                task
                    .Add(taskFactory.Goto().Init(itemInWay))
                    .Add(taskFactory.Pickup().Init(itemInWay))
                    .Add(taskFactory.Goto().Init(tile))
                    .Add(taskFactory.Drop().Init(tile, itemInWay));
            }
            return task;
        }
        return null;
    }

    /// <summary>Cache of the ordered job lists per manual workshop, used when sequencing production tasks.</summary>
    [NotNull]
    private Dictionary<ManualWorkshopCC, List<Recipe>> bufferedWorkshopJobs = new Dictionary<ManualWorkshopCC, List<Recipe>>();
}
