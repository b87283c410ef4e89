/*
 * Runs a workshop that produces on its own, with no colonist involved. A coroutine registered in
 * Start wakes roughly once a second. When the building is enabled, not under construction and its
 * output boxes are empty, FindJob picks the first recipe whose ingredients can be fetched. The
 * coroutine then reserves the building and those ingredients, closes the boxes and waits out the
 * build time while stepping the animation. Finally it calls ExecuteProduction, frees the
 * reservations and reopens the boxes. Warning and ItemsInTheWay use the same box, tile and
 * inserter data to report problems to the player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public class AutomaticWorkshopCC : AbstractWorkshopCC, IDisableableBuilding {
    /// <summary>
    /// Seconds each box animation frame is held, so a full close or open sequence takes a few
    /// tenths of a second.
    /// </summary>
    private const float BoxOpenCloseDelay = 0.15f;
    /// <summary>
    /// Time.time when the current run began, read by ProductionTime for the completion display.
    /// </summary>
    private float productionStartTime;
    /// <summary>
    /// Recipe being produced right now. FindJob sets it, and the coroutine clears it before each
    /// search and after each run, so CurrentRecipe returns null while the building is idle.
    /// </summary>
    public Recipe job;
    public bool BuildingEnabled = true;
    [Inject, NotNull] private RecipeUtil recipeUtil;
    [Inject, NotNull] private List<InserterCC> inserters;

    /// <summary>
    /// Copies the two dependencies from the fast-path container instead of relying on attribute
    /// injection. The base call comes first so that the inherited fields are filled as well.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        base.InjectFrom(injectionFastPath);
        recipeUtil = injectionFastPath.recipeUtil;
        inserters = injectionFastPath.inserters;
    }

    public void ToggleBuildingEnabled() { BuildingEnabled = !BuildingEnabled; }
    public bool IsBuildingEnabled() { return BuildingEnabled; }

    public override Recipe CurrentRecipe() { return job; }
    public override float CurrentCompletion() {
        // ProductionTime is whole seconds, so progress moves in steps: with buildtime 4 and 2.7 s
        // elapsed, it gives floor 2 / 4 = 0.5. A missing job or a zero buildtime yields 0 rather
        // than dividing by zero.
        return job != null && job.buildtime != 0f ? ProductionTime / (float) job?.buildtime : 0f;
    }

    private int ProductionTime => Mathf.FloorToInt(Time.time - productionStartTime);

    public override void Start() {
        base.Start();
        WelmeraThreadDispatcher.Register(ProductionExecutor());
    }

    protected override IEnumerable<Recipe> PropagateJobs() { return type.recipes; }

    /// <summary>
    ///     supplies the building the nessesary resources and then starts the production of items
    /// </summary>
    private IEnumerator ProductionExecutor() {
        // Waits three frames before the first check, then stops if the Unity object has already
        // been destroyed.
        yield return null;
        yield return null;
        yield return null;
        if (this == null) { yield break; }
        var animationController = GetComponent<AnimationCC>();
        while (true) {
            // Each pass works only on a live, enabled component whose GameObject no longer carries
            // a ConstructionJobCC.
            if (this != null && enabled && !gameObject.HasComponent<ConstructionJobCC>()) {
                job = null;
                // Requiring empty output boxes keeps a new run from starting before the last
                // products have been taken away.
                if (BuildingEnabled && OutputBoxesEmpty() && FindJob(out var inputs)) {
                    if (job == null) { throw new NullReferenceException("job"); }
                    // Both the building and every fetched ingredient are reserved for the whole
                    // run.
                    this.Reserve(this);
                    if (inputs == null) { throw new NullReferenceException("inputs"); }
                    foreach (var gameObject1 in inputs) { this.Reserve(gameObject1); }
                    effects.StartProductionEffects();
                    // The box-closing animation runs as a separate coroutine, so production timing
                    // does not wait for it.
                    WelmeraThreadDispatcher.Register(CloseBoxes());
                    productionStartTime = Time.time;
                    // In frame-by-frame mode the build time is split evenly across the frames:
                    // buildtime 6 with 3 frames holds each frame for 2 s.
                    if (animationController != null && type.AnimationMode == 0 && animationController.FrameCount > 1) {
                        for (var i = 0; i < animationController.type.AnimationFrames; i++) {
                            animationController.SetFrameManual(i);
                            if (job == null) { throw new NullReferenceException("job"); }
                            var waitUntil = Time.time +
                                            ((float) job.buildtime) / animationController.type.AnimationFrames;
                            while (Time.time < waitUntil) { yield return null; }
                        }
                    } else {
                        if (job == null) { throw new NullReferenceException("job"); }
                        var waitUntil = Time.time + job.buildtime;
                        while (Time.time < waitUntil) { yield return null; }
                    }

                    if (job == null) { throw new NullReferenceException("job"); }
                    // Products are created only after the whole wait has passed.
                    ExecuteProduction(null, job, inputs, null, out _);
                    inputs = null;

                    effects.StopProductionEffects();

                    // Reservations are released only if the component and its GameObject still
                    // exist after the wait.
                    if (this != null && gameObject != null) {
                        this.Free(this);
                        this.Free(gameObject);
                    }

                    WelmeraThreadDispatcher.Register(OpenBoxes());
                }

                inputs = null;
            }

            job = null;
            // Pauses one second between attempts, whether or not a run happened.
            var waitUntil2 = Time.time + 1;
            while (Time.time < waitUntil2) { yield return null; }
        }
        // ReSharper disable once IteratorNeverReturns
    }

    /// <summary>
    /// True when no output box tile holds any item. Null boxes are ignored, and an empty box list
    /// counts as empty.
    /// </summary>
    public bool OutputBoxesEmpty() {
        return outputBoxes.None(ob =>
            ob != null && TileManager.GetNotNull(ob).itemsOnTile.Any());
    }

    /// <summary> plays the closing animation of this buildings open/close boxes </summary>
    private IEnumerator CloseBoxes() {
        // Steps through frames 1 to 4, holding each one for BoxOpenCloseDelay, and quits early if
        // the building is destroyed mid-animation.
        for (var i = 1; i < 5; i++) {
            if (this == null || transform == null) { yield break; }
            foreach (var inputBox in inputBoxes) {
                if (inputBox != null) { inputBox.GetComponent<AnimationCC>()?.SetFrameManual(i); }
            }

            foreach (var outputBox in outputBoxes) {
                if (outputBox != null) { outputBox.GetComponent<AnimationCC>()?.SetFrameManual(i); }
            }

            var waitUntil = Time.time + BoxOpenCloseDelay;
            while (Time.time < waitUntil) { yield return null; }
        }
    }

    /// <summary> plays the opening animation of this buildings open/close boxes </summary>
    private IEnumerator OpenBoxes() {
        // Plays frames 4 down to 0, the reverse of CloseBoxes, so the boxes end on frame 0.
        for (var i = 4; i >= 0; i--) {
            if (this == null || transform == null) { yield break; }
            foreach (var inputBox in inputBoxes) {
                if (inputBox != null) { inputBox.GetComponent<AnimationCC>()?.SetFrameManual(i); }
            }

            foreach (var outputBox in outputBoxes) {
                if (outputBox != null) { outputBox.GetComponent<AnimationCC>()?.SetFrameManual(i); }
            }

            var waitUntil = Time.time + BoxOpenCloseDelay;
            while (Time.time < waitUntil) { yield return null; }
        }
    }

    /// <summary> searches for a job that can be performed with the ingredients available to this building </summary>
    public bool FindJob(out List<GameObject> inputs) {
        // The list is always new, so callers get an empty list rather than null when no recipe
        // fits.
        inputs = new List<GameObject>();
        if (type == null) { throw new NullReferenceException("type"); }
        if (recipeUtil == null) { throw new NullReferenceException("recipieUtil"); }
        // The loop variable shadows the field; the chosen recipe is stored through this.job.
        // Recipes are tried in the order of jobs, and the first whose ingredients are fetched
        // wins.
        foreach (var job in jobs) {
            var x = recipeUtil.FetchIngredientsIT(job.inputs, InputPositions, this);
            if (x != null) {
                inputs.AddRange(x);
                this.job = job;
                return true;
            }
        }

        return false;
    }

    public override (bool, string) Warning() {
        // Output stockpile checks apply only when no inserter takes items from an output tile.
        if (!IsUnloadedByInserters()) {
            //Does it have a possible outputStockpile?
            if (outputStockpiles.Count(sp => sp != null && sp.GetTiles().Any()) == 0) {
                return (true, "WorkshopAuto.Status.NoOutput");
            }

            if (jobs.Any(j => !OutputStockpilesAcceptAllOutputs(j))) {
                return (true, "WorkshopAuto.Status.NoOutputForProduct");
            }
        }

        // Warns when inserters feed some input tiles but leave at least one input tile without an
        // inserter.
        if (IsServedByInserters() && InputTiles.Any(it => inserters.None(i => i != null && i.OutputTile == it))) {
            return (true, "WorkshopAuto.Status.PartialServe");
        }

        return base.Warning();
    }

    public bool IsServedByInserters() {
        return inserters != null && inserters.Any(i => i != null && InputTiles.Contains(i.OutputTile));
    }

    public bool IsUnloadedByInserters() {
        return inserters != null && inserters.Any(i => i != null && OutputTiles.Contains(i.InputTile));
    }

    /// <summary>
    ///     Items that don't fit any recipe inside the stockpile which was set as an output stockpile by the player.
    /// </summary>
    [NotNull]
    public List<GameObject> ItemsInTheWay() {
        // Collects every item with metadata on the input box tiles. The list is returned only if
        // at least one of those items fits no recipe input; otherwise it comes back empty.
        var inputItems = new List<GameObject>();
        var anyMatch = false;
        foreach (var box in inputBoxes) {
            if (box == null) { continue; }

            var tile = box.GetTile();
            if (tile == null) { continue; }

            foreach (var item in tile.itemsOnTile) {
                if (item == null || !item.HasMeta()) { continue; }

                inputItems.Add(item);
                if (jobs.None(j => j != null && j.inputs.Contains(item.GetObjectType()))) { anyMatch = true; }
            }
        }

        if (!anyMatch) { inputItems.Clear(); }

        return inputItems;
    }

    private void OnDisable() {
        //Note: this isnt really robust for cases like shoveling or relocating
        foreach (var inputGood in InputTiles.SelectMany(t => t.itemsOnTile)) {
            // Releases only items reserved by this building, so other reservations stay untouched.
            if (inputGood != null && inputGood.ReservedBy<GameObject>() == this) { this.Free(inputGood); }
        }
    }
}
