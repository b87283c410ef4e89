/*
 * Implements the build tool, which places the chosen ObjectType on tiles and shows a preview of it
 * first. SetType picks the type, a random model variation and an optional callback, then resets
 * the blueprint and turns on the tile overlay. While the tool is active, UpdateBlueprint and
 * UpdateBlueprintPosition track rotation, variation and the preview's world position, and the
 * arrow methods read them. Update shows the ingredient cost of the dragged area in sizePreview.
 * OnSelect sends each tile to BuildOnTile, which either removes a matching object (toggle builds)
 * or calls Create to spend ingredients, spawn the object, clear the covered tiles and attach a
 * construction job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class DoBuild : AbstractDo
{
    [Inject] private ObjectFactory objectFactory;

    [Inject] private ObjectDestroyer objectDestroyer;

    [Inject]
    protected BuildabilityChecker buildabilityChecker;

    [Inject] private BuildCursorGenerator cursorGenerator;

    [Inject] private DiContainer diContainer;

    [Inject] protected TileUtil tileUtil;

    [Inject] public BuildUtil buildUtil;

    [Inject] protected InjectionFastPath injectionFastPath;

    [Inject] private ObjectTypeRepo objectTypeRepo;

    [Inject] private RecipeUtil recipeUtil;

    [Inject] private DecorationEvaluator decorationEvaluator;

    [InjectOptional] private MouseController mouseController;

    [InjectOptional] private BlueprintManager blueprintManager;

    [InjectOptional] private DragProcessor dragProcessor;

    /// <summary>
    /// Yaw in degrees. UpdateBlueprint moves it in steps of 90 and wraps it into 0..359.
    /// </summary>
    public int rotation;
    /// <summary>
    /// Index of the model variant. SetType picks it at random and UpdateBlueprint cycles it.
    /// </summary>
    public int variation;

    public ObjectType type;

    /// <summary>
    /// Callback that Create runs on each object it spawns. SetType replaces it every time, so
    /// passing no callback clears any earlier one.
    /// </summary>
    private Action<GameObject> lateCall;
    /// <summary>
    /// World position of the blueprint as last placed. SetType resets it to zero, and the arrow
    /// methods treat zero as "not placed yet".
    /// </summary>
    private Vector3 position;
    /// <summary>
    /// Makes the missing-ingredients message fire only once per OnSelect. OnSelect resets it at the
    /// start.
    /// </summary>
    private bool errorlog;

    /// <summary>
    /// True for types with multi-placement recipes and for items. A drag then builds on every valid
    /// tile, and the cursor is an empty object.
    /// </summary>
    [Pure]
    public bool MultiBuild()
    {
        return type != null
               && (type.buildingRecipeInfo != null
                   && type.buildingRecipeInfo.MultiPlacement
                   || type.IsItem);
    }

    public override bool UseCorrectedMousePosition()
    {
        return false;
    }

    public override string HintText()
    {
        return localization.Get("UI.Build.Hint");
    }

    public override Texture2D CursorIcon()
    {
        return cursorRepo.construct;
    }

    public override Texture2D Icon()
    {
        return type?.GetIcon();
    }

    /// <summary>
    /// Virtual so the debug tool can accept every tile.
    /// </summary>
    public virtual bool Valid([CanBeNull] Tile tile)
    {
        return tile != null && type != null
                            && buildabilityChecker.Valid(type, tile, rotation);
    }

    /// <summary>
    /// Matches the overlay's predicate signature, so it can be passed as a method group in
    /// ActivateOverlay.
    /// </summary>
    [Pure]
    private bool CanBuild([CanBeNull] Tile t)
    {
        return buildabilityChecker.CanBuild(type, t, rotation, true, true);
    }

    /// <summary>
    /// Checks only the tile at the rectangle's position corner, not every tile the rectangle
    /// covers.
    /// </summary>
    public bool CanBuild(Rect rect)
    {
        var t = TileManager.Get(rect.position.x, rect.position.y);
        return t != null && type != null &&
               buildabilityChecker.Valid(type, t, rotation);
    }

    [NotNull]
    public override GameObject CreateCursorObject()
    {
        if (type == null)
        {
            throw new NullReferenceException(nameof(type));
        }

        // Multi-build types get an empty cursor object, so no model preview follows the mouse.
        if (MultiBuild())
        {
            return new GameObject();
        }

        return cursorGenerator.Create(type, variation, rotation);
    }


    /// <summary>
    /// t must not be null, because its modelInfo is read straight away.
    /// </summary>
    public void SetType([NotNull] ObjectType t,
                        [CanBeNull] Action<GameObject> _lateCall = null)
    {
        type = t;
        lateCall = _lateCall;
        // Floors a random fraction of the variation count. For example, with 3 variations and a
        // random value of 0.5, floor(1.5) gives variant 1.
        variation = Mathf.FloorToInt(Random.value * type.modelInfo.ModelVariations);
        // Until the blueprint is positioned again, the arrows fall back to the base positions.
        position = new Vector3();
        if (blueprintManager != null)
        {
            blueprintManager.SetRotation(rotation);
            blueprintManager.Clear();
        }

        ActivateOverlay();
    }

    public override void Update()
    {
        if (sizePreview != null)
        {
            var t = "";
            var warning = false;
            // The cost readout appears only for instant-build foundations that have ingredients
            // and a drag processor. In every other case the text is cleared and the warning is
            // turned off.
            if (type != null && type.recipeInfo != null
                             && type.foundationInfo != null && type.recipeInfo.InstaBuild
                             && dragProcessor != null
                             && !string.IsNullOrEmpty(type.recipeInfo.Ingredients))
            {
                foreach (var ingredient in Util.ParseRecommendationString(type.recipeInfo.Ingredients))
                {
                    var ot = objectTypeRepo.Get(ingredient.name);
                    // Stock counts only available objects of the ingredient type that lie on
                    // player-faction tiles.
                    var count = tagRepo.AllByType(ot)
                                       .Count(o => o.Available()
                                                   && o.GetTile()?.faction ==
                                                   Faction.Player);
                    var msubProd = 0;
                    // The hover rectangle's bounds are rounded and treated as inclusive, and each
                    // tile in it where the type can be built at rotation 0 counts once.
                    for (var x = Mathf.RoundToInt(dragProcessor.currentHoverRect
                                                               .xMin);
                         x <= Mathf.RoundToInt(dragProcessor.currentHoverRect
                             .xMax);
                         x++)
                    {
                        for (var y = Mathf.RoundToInt(dragProcessor
                                                     .currentHoverRect.yMin);
                             y <= Mathf.RoundToInt(dragProcessor
                                 .currentHoverRect.yMax);
                             y++)
                        {
                            var ct = TileManager.Get(x, y);
                            if (ct != null && buildabilityChecker.CanBuild(type,
                                    ct, 0,
                                    true, true))
                            {
                                msubProd++;
                            }
                        }
                    }

                    // For example, 2 of an ingredient per building and 6 buildable tiles give a
                    // cost of 12. Against a stock of 10, the line reads "name: 12/10" and the
                    // warning turns on.
                    var cost = ingredient.count * msubProd;
                    if (cost > count)
                    {
                        warning = true;
                    }

                    t = t + $"{ot.localizedName}: {cost}/{count}" +
                        " \n";
                }
            }

            sizePreview.SetWarning(warning);
            sizePreview.text = t;
        }
    }

    public override void UpdateBlueprint(GameObject blueprint)
    {
        if (blueprint == null)
        {
            throw new ArgumentNullException(nameof(blueprint));
        }

        if (type == null) return;

        if (Input.GetButtonDown("RotateRight"))
        {
            // Rotating right from 270 reaches 360, which wraps to 0. Rotating left from 0 wraps to
            // 270 below.
            rotation += 90;
            if (rotation >= 360)
            {
                rotation -= 360;
            }

            if (blueprintManager != null)
            {
                blueprintManager.SetRotation(rotation);
            }

            // Fired after every rotation step, in either direction.
            signalBus.Fire<Signal.BuildingRotated>();
        }

        if (Input.GetButtonDown("RotateLeft"))
        {
            rotation -= 90;
            if (rotation < 0)
            {
                rotation += 360;
            }

            if (blueprintManager != null)
            {
                blueprintManager.SetRotation(rotation);
            }

            signalBus.Fire<Signal.BuildingRotated>();
        }

        if (Input.GetButtonDown("CycleVariation"))
        {
            variation++;
            // Wraps at the prefab count; SetType uses the ModelVariations count instead.
            if (variation >= type.modelInfo.Prefabs.Count)
            {
                variation = 0;
            }

            if (blueprintManager != null)
            {
                // Clears the blueprint so it is rebuilt with the new variant, then restores its
                // rotation.
                blueprintManager.Clear();
                blueprintManager.SetRotation(rotation);
            }
        }
    }

    public override void UpdateBlueprintPosition([CanBeNull] GameObject blueprint, Vector3 pos)
    {
        if (blueprint != null)
        {
            var blueprintTransform = blueprint.transform;
            if (blueprintTransform == null)
            {
                throw new ArgumentNullException(nameof(blueprintTransform));
            }

            // Turns the cursor position into the building's actual placement for the current
            // rotation. The stored result is what the arrow indicators are offset from.
            blueprintTransform.position = buildUtil.ToActualPosition(
                pos, Quaternion.Euler(0, rotation, 0), type);
            position = blueprintTransform.position;
        }
    }

    [CanBeNull]
    public virtual GameObject Create([NotNull] Tile tile)
    {
        if (type == null)
        {
            throw new NullReferenceException(nameof(type));
        }

        if (tile == null)
        {
            throw new ArgumentNullException(nameof(tile));
        }

        // Instant builds must pay their ingredients at once. If FetchIngredients returns null,
        // nothing is spawned and the method returns null.
        if (type.recipeInfo != null
            && type.recipeInfo.InstaBuild
            && !string.IsNullOrEmpty(type.recipeInfo.Ingredients))
        {
            // Unknown ingredient names are dropped. The query is lazy, so it is enumerated again
            // when the missing-ingredients message is built.
            var ots = Util.ParseRecipeString(type.recipeInfo.Ingredients)
                          .Select(objectTypeRepo.Get)
                          .Where(ot => ot != null);
            var ingredients = recipeUtil.FetchIngredients(ots);
            if (ingredients == null)
            {
                var ingName = ots.Select(ot => ot.localizedName).Cat(", ");
                if (!errorlog)
                {
                    signalBus.Fire(new Signal.EventHappened(
                        localization.Get("Message.Ingredients.Missing",
                            ingName), IconName(), null, null,
                        MessageInfo.EJingle.Negative));
                    errorlog = true;
                }

                return null;
            }
            else
            {
                foreach (var ingredient in ingredients)
                {
                    // The fetched ingredient objects are destroyed, which is how they are
                    // consumed.
                    objectDestroyer.Destroy(ingredient);
                }
            }
        }

        // EvenOffset shifts the spawn point of the footprint. Its z part is added to the tile's y
        // coordinate.
        var o = objectFactory.Create(type, tile.x + buildUtil.EvenOffset(type).x,
            tile.y + buildUtil.EvenOffset(type).z, null, 0, rotation,
            variation,
            Faction.Player);
        lateCall?.Invoke(o);
        DoDebugBuild.LogSpawn(type.name, tile.x + buildUtil.EvenOffset(type).x,
            tile.y + buildUtil.EvenOffset(type).z, rotation,
            variation);
        // Clears every tile under the new footprint at the current rotation.
        foreach (var t in buildabilityChecker.TilesCoveredByBuilding(
                     type, tile, rotation, 0))
        {
            tileUtil.Clear(t);
        }

        // Buildings that are not instant get a ConstructionJobCC on the spawned object. The job is
        // injected and then initialised with the recipe, so the object is built over time.
        if (type.recipeInfo != null && !type.recipeInfo.InstaBuild)
        {
            var job =
                diContainer.InstantiateComponent<ConstructionJobCC>(o);
            job.InjectFrom(injectionFastPath);
            job.Init(type.recipeInfo, type);
        }

        return o;
    }

    /// <summary>
    /// Second overlay predicate for claim types. It accepts non-neutral tiles whose squared
    /// distance to the hovered tile is below ClaimRange2.
    /// </summary>
    private bool CanExtend([CanBeNull] Tile t, int ClaimRange2)
    {
        if (t == null)
        {
            return false;
        }

        if (mouseController == null)
        {
            return false;
        }

        var hover = mouseController.hovertile;
        if (hover == null)
        {
            return false;
        }

        if (t.faction == Faction.Neutral)
        {
            return false;
        }

        return t.Dist2(hover) < ClaimRange2;
    }

    /// <summary>
    /// Same range test as CanExtend, but without the faction check.
    /// </summary>
    private bool CanDecorate([CanBeNull] Tile t, int ClaimRange2)
    {
        if (t == null)
        {
            return false;
        }

        if (mouseController == null)
        {
            return false;
        }

        var hover = mouseController.hovertile;
        if (hover == null)
        {
            return false;
        }

        return t.Dist2(hover) < ClaimRange2;
    }

    public override void Activate()
    {
        base.Activate();
        sizePreview.text = "";
        sizePreview.SetEnabled(true);
        if (dragProcessor != null)
        {
            // Stops the drag processor from writing its own text while this tool fills
            // sizePreview. Deactivate turns it back on.
            dragProcessor.UpdateText = false;
        }
    }

    private void ActivateOverlay()
    {
        sizePreview.text = "";
        if (buildableOverlay != null)
        {
            var claimInfo = type?.claimInfo;
            var deco = type?.decorationInfo;
            // Picks one of three overlay modes. Claim types add a range predicate, decoration
            // types use per-tile colours, and everything else shows buildability only.
            if (claimInfo != null && mouseController != null)
            {
                // Squared radius one less than the claim range. For example, ClaimRange 5 gives
                // 16, so tiles closer than 4 to the hover tile pass.
                var cr2 = (claimInfo.ClaimRange - 1) *
                          (claimInfo.ClaimRange - 1);
                buildableOverlay.Activate(CanBuild,
                    t => CanExtend(t, cr2));
            }
            else if (deco != null && mouseController != null)
            {
                // For example, a decoration range of 2.5 gives 6.25, which rounds to 6.
                var cr2 = Mathf.RoundToInt(deco.Range * deco.Range);
                buildableOverlay.Activate(t =>
                    DecoOverlayColor(buildableOverlay, t, cr2));
            }
            else
            {
                buildableOverlay.Activate(CanBuild);
            }
        }
    }

    /// <summary>
    /// The order of the checks matters. A tile that is already decorated gets a fixed
    /// half-transparent colour even if it could not be built on. After that, unbuildable tiles are
    /// marked, and buildable tiles are split by whether they are within range of the hovered tile.
    /// </summary>
    private Color DecoOverlayColor([NotNull] BuildableOverlay overlay,
                                   [CanBeNull] Tile t, int range)
    {
        if (t == null)
        {
            return overlay.UnBuildable;
        }

        var readyColor = Util.FromHSVA(0.3f, 0.5f, 1f, 0.5f);
        if (decorationEvaluator.HasDecoration(t))
        {
            return readyColor;
        }

        if (!CanBuild(t))
        {
            return overlay.UnBuildable;
        }

        if (CanDecorate(t, range))
        {
            return overlay.Buildable;
        }

        return overlay.WarnBuildable;
    }


    public override void Deactivate()
    {
        if (buildableOverlay != null)
        {
            buildableOverlay.Deactivate();
        }

        if (blueprintManager != null)
        {
            blueprintManager.Clear();
        }

        sizePreview.SetEnabled(false);
        sizePreview.SetWarning(false);
        if (dragProcessor != null)
        {
            dragProcessor.UpdateText = true;
        }
    }

    public override void OnSelect(GameObject _go, IEnumerable<Tile> tiles)
    {
        // Reset so each selection can report missing ingredients at most once, even when many
        // tiles fail.
        errorlog = false;
        // A single tile, or a type that is not multi-build, uses only the tile under the cursor
        // after the same rotated position conversion as the blueprint.
        if (tiles.Count() > 1 && MultiBuild())
        {
            foreach (var buildTile in tiles.Where(Valid))
            {
                if (buildTile != null)
                {
                    BuildOnTile(buildTile);
                }
            }
        }
        else
        {
            var mousePos =
                TileManager.Get(buildUtil.ToActualPosition(
                    MouseController.cursorpos,
                    Quaternion.Euler(0, rotation, 0), type));
            if (mousePos != null && Valid(mousePos))
            {
                BuildOnTile(mousePos);
            }
        }

        sizePreview.text = "";
    }

    public override Vector3? UpArrowPosition()
    {
        // Uses the base position when there is no placed blueprint or the type defines no up-arrow
        // offset. Otherwise the offset is rotated with the building and added to its position.
        if (type == null || this.position == Vector3.zero || type.buildingInfo == null || type.buildingInfo.UpIndicationArrow == Vector3.zero)
        {
            return base.UpArrowPosition();
        }

        return position + Quaternion.Euler(0, rotation, 0) * type.buildingInfo.UpIndicationArrow;
    }

    public override Vector3? DownArrowPosition()
    {
        // Same fallback rule as UpArrowPosition, using the down-arrow offset.
        if (type == null ||  this.position == Vector3.zero || type.buildingInfo == null || type.buildingInfo.DownIndicationArrow == Vector3.zero)
        {
            return base.DownArrowPosition();
        }

        return position + Quaternion.Euler(0, rotation, 0) * type.buildingInfo.DownIndicationArrow;
    }

    private void BuildOnTile([NotNull] Tile tile)
    {
        if (type == null)
        {
            return;
        }

        // For toggle builds, selecting a tile that already holds the same type at the same yaw
        // (within 1 degree) removes that object instead of building another.
        var isToggleBuild = type.recipeInfo != null &&
                            type.recipeInfo.ToggleBuild == true;
        signalBus.Fire(new Signal.SoundEvent("Paper"));
        var similarTileObject = tile.stuffOnTile.FirstOrDefault(e =>
            e != null && e.transform != null &&
            (object)e.GetObjectType() == type &&
            Math.Abs(e.transform.rotation.eulerAngles.y - rotation) < 1);
        if (isToggleBuild && similarTileObject != null)
        {
            objectDestroyer.Destroy(similarTileObject);
        }
        else
        {
            var o = Create(tile);
            if (o != null)
            {
                // Newly created objects get their actor activated and claim colour guessed. They
                // are set to the player faction unless control is held and the object has meta.
                o.GetComponent<ActorCC>()?.Activate();
                o.GetComponent<PlayerClaimCC>()?.GuessColor();
                if (!inputUtil.control() && o.HasMeta())
                {
                    o.SetFaction(Faction.Player);
                }
            }
        }
    }
}
