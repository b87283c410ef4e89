/*
 * Clear-zone tool: a selection removes zone tiles, destroys construction jobs on them and then
 * deconstructs objects. A selection of more than one tile targets every deconstructable on it.
 * Zero or one tile targets only the hovered object, chosen from those covering that tile by a
 * counter that CycleVariation increments and CreateCursorObject resets. In debug mode, alt
 * destroys everything on the tiles outright. Track, station, factory and last-bonfire guards can
 * refuse a deletion, and the track message flag is reset on each selection so that message is
 * posted at most once per selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DoRemoveZone : AbstractDo
{
    [Inject] [NotNull] private readonly List<RoadCC> roadCCs;
    [Inject][NotNull] private readonly List<PlayerClaimCC> playerClaims;
    [Inject][NotNull] private readonly List<ConstructionJobCC> constructionControllers;
    [Inject] [NotNull] private readonly List<ActorCC> actors;
    [Inject] [NotNull] private readonly List<IDeconstructable> DeconstructableStuff;
    [Inject][NotNull] private readonly DiContainer diContainer;
    [Inject][NotNull] private readonly ObjectDestroyer objectDestroyer;
    [Inject][NotNull] private readonly DebugModeState debugModeState;
    [Inject][NotNull] private readonly ZoneManager zoneManager;
    [Inject][NotNull] private readonly MouseController mouseController;
    [Inject][NotNull] private readonly List<SemaphoreCC> semaphores;
    int variation;
    /// <summary>
    /// Set by FireTrackErrorMessage and cleared at the start of each OnSelect.
    /// </summary>
    private bool reservedTrainMessageFired;
    [Inject][NotNull] private readonly TileEnumerator tileEnumerator;

    public override string IconName()
    {
        return "wreckingball";
    }

    public override string ButtonID()
    {
        return "ClearZone";
    }

    public override string HintText()
    {
        return localization.Get("UI.ClearZone.Hint");
    }

    public override void OnSelect(GameObject go, IEnumerable<Tile> tiles)
    {
        signalBus.Fire(new Signal.SoundEvent("PlaceZone"));

        reservedTrainMessageFired = false;
        Tile[] tilesEnum = tiles as Tile[] ?? tiles.ToArray();

        // The debug path replaces the normal clearing entirely.
        if (inputUtil.alt() && debugModeState)
        {
            DebugForceDelete(tilesEnum);
            return;
        }

        // The negated result decides whether foundations may be deconstructed later in this
        // selection.
        bool canDeltePlatforms = zoneManager.RemoveTiles(tilesEnum);
        RemoveConstructionJobs(tilesEnum);
        DeleteOrCreateDeconstructjobs(tilesEnum, !canDeltePlatforms);
    }

    private void DebugForceDelete([NotNull] Tile[] tilesEnum)
    {
        // Distinct stops an object that is listed on several tiles from being destroyed twice.
        foreach (GameObject obj in tilesEnum.SelectMany(t => t?.stuffOnTile).Distinct().ToList())
        {
            objectDestroyer.Destroy(obj,true);
        }
        foreach (GameObject obj in tilesEnum.Select(t => t?.autoRemoveScenery).NotNull().Distinct().ToList())
        {
            objectDestroyer.Destroy(obj,true);
        }
        // Actors and roads are matched by the tile they stand on.
        foreach (ActorCC a in actors.Where(a => a != null && tilesEnum.Contains(TileManager.Get(a))).ToList())
        {
            objectDestroyer.Destroy(a.gameObject, true);
        }
        foreach (RoadCC r in roadCCs.Where(r => r != null && tilesEnum.Contains(TileManager.Get(r))).ToList())
        {
            objectDestroyer.Destroy(r.gameObject, true);
        }
    }

    private void DeleteOrCreateDeconstructjobs([NotNull] Tile[] tiles, bool deleteFoundations)
    {
        // An empty selection also falls to the single-object branch and acts on the hovered
        // object.
        if (tiles.Length > 1)
        {
            List<IDeconstructable> marked = DeconstructableStuff.Where(wc =>
                wc != null && wc.DeconstuctableObject() != null && tiles.Contains(TileManager.Get(wc.DeconstuctableObject()))).ToList();

            // Foundations are only removed when the selection holds no deconstructable object; for
            // example, two walls on the tiles set this to false even if zone removal allowed it.
            deleteFoundations &= !marked.Any();

            foreach (IDeconstructable wc in marked)
            {
                DeleteObject(wc);
            }

            if (deleteFoundations)
            {
                foreach (Tile tile in tiles)
                {
                    if (tile.foundation != null)
                    {
                        objectDestroyer.Deconstruct(tile.foundation);
                        // The reference is cleared so the tile no longer points at the foundation
                        // being deconstructed.
                        tile.foundation = null;
                    }
                }
            }
        }
        else
        {
            IDeconstructable wc = ObjectToDelete();
            if (wc != null) DeleteObject(wc);
        }
    }

    /// <summary>
    /// The checks run in a fixed order, and any refusal returns before deconstruction: a reserved
    /// track, a station or factory with a reserved track, or the last finished bonfire. Objects
    /// that have meta are either deconstructed at once or given a DeconstructCC. Objects without
    /// meta are destroyed directly.
    /// </summary>
    private void DeleteObject([NotNull] IDeconstructable toDel)
    {
        GameObject go = toDel.DeconstuctableObject();
        if (go != null)
        {
            TrackCC track = go.GetComponent<TrackCC>();
            if (track != null)
            {
                if (track.IsReserved())
                {
                    FireTrackErrorMessage(go);
                    return;
                }

                // Semaphores on the track's tile go with the track, because they are destroyed
                // before the track itself is handled.
                Tile tile = go.GetTile();
                foreach (SemaphoreCC s in semaphores
                    .Where(s => s != null && s.GetTile() == tile).ToList())
                {
                    if (s != null)
                    {
                        objectDestroyer.Destroy(s.gameObject, true);
                    }
                }
            }

            TrainStationCC station = go.GetComponent<TrainStationCC>();
            if (station != null)
            {
                if (station.GetTracks().Any(t => t.IsReserved()))
                {
                    FireTrackErrorMessage(go);
                    return;
                }
            }

            TrainFactoryCC factory = go.GetComponent<TrainFactoryCC>();
            if (factory != null)
            {
                if (factory.GetTracks().Any(t => t.IsReserved()))
                {
                    FireTrackErrorMessage(go);
                    return;
                }
            }

            if (go.GetComponent<PlayerClaimCC>() != null)
            {
                // Counts claims that are neither under construction nor already being
                // deconstructed; with two such claims removal goes ahead, with one it is refused.
                if (playerClaims.Count(c => c != null && (c.gameObject.GetComponent<ConstructionJobCC>() == null) &&
                                            (c.gameObject.GetComponent<DeconstructCC>() == null)) <= 1)
                {
                    FireBonfireErrorMessage(go);
                    return;
                }
            }

            if (go.HasMeta())
            {
                BuildingRecipeInfo recipe = go.GetObjectType().recipeInfo;
                // A missing recipe or an instant-build recipe means there is no deconstruction job
                // to wait for.
                if (recipe == null || recipe.InstaBuild)
                {
                    objectDestroyer.Deconstruct(go);
                }
                else
                {
                    // Only one DeconstructCC is added, so clearing the same object again does not
                    // queue a second job.
                    if (!go.HasComponent<DeconstructCC>()) diContainer.InstantiateComponent<DeconstructCC>(go);
                }
            }
            else
            {
                Debug.LogWarning($"No meta for {go.name}");
                UnityEngine.Object.Destroy(go);
            }
        }
    }

    private void FireTrackErrorMessage([NotNull] GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));

        if (!reservedTrainMessageFired)
        {
            reservedTrainMessageFired = true;
            signalBus.Fire(new Signal.EventHappened(localization.Get("UI.Error.TrackReserved"),
                "tracks", go, go.GetTile()));
        }
    }

    private void FireBonfireErrorMessage([NotNull] GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));

        // Unlike the track message, this one is not limited to once per selection.
        signalBus.Fire(new Signal.EventHappened(localization.Get("UI.Error.LastBonfire"),
            "Construct", go, go.GetTile()));
    }

    /// <summary>
    /// Every construction job standing on a selected tile is destroyed immediately.
    /// </summary>
    private void RemoveConstructionJobs([NotNull] IEnumerable<Tile> tiles)
    {
        foreach (ConstructionJobCC wc in constructionControllers.Where(wc => wc != null && tiles.Contains(TileManager.Get(wc))).ToList())
        {
            objectDestroyer.Destroy(wc.gameObject, true);
        }
    }

    public override void UpdateBlueprint(GameObject blueprint)
    {
        // The preview is rebuilt on each call: old children are removed, then the current target
        // is added.
        base.UpdateBlueprint(blueprint);
        blueprint.ClearChildren();
        IDeconstructable wc = ObjectToDelete();
        if (wc != null) AddPreviewObject(blueprint, wc);
    }

    private void AddPreviewObject([NotNull] GameObject blueprint, [CanBeNull] IDeconstructable deconstructable)
    {
        if (deconstructable == null) return;
        // The child is created before the checks, so an object without a mesh leaves only an empty
        // child.
        GameObject blueprintObject = new GameObject();
        blueprintObject.SetParent(blueprint);
        try
        {
            GameObject deleteObj = deconstructable.DeconstuctableObject();
            if (deleteObj == null)
            {
                return;
            }

            MeshFilter deleteObjectMesh = deleteObj.GetComponent<MeshFilter>();
            if (deleteObjectMesh == null)
            {
                return;
            }

            if (blueprintObject == null) throw new NullReferenceException("go");
            MeshFilter meshFilter = blueprintObject.AddComponentNotNull<MeshFilter>();
            meshFilter.mesh = deleteObjectMesh.mesh;
            MeshRenderer meshRenderer = blueprintObject.AddComponentNotNull<MeshRenderer>();
            // The preview is a red copy of the target's mesh, placed and rotated like it and
            // scaled by 1.1 relative to its parent.
            meshRenderer.material = new Material(Shader.Find("Standard")) { color = Color.red };
            if (blueprintObject.transform == null) throw new NullReferenceException("go.transform");
            if (deleteObj.transform == null) throw new NullReferenceException("dgo.transform");
            blueprintObject.transform.rotation = deleteObj.transform.rotation;
            blueprintObject.transform.position = deleteObj.transform.position;
            blueprintObject.transform.localScale = Vector3.one * 1.1f;
        }
        catch (Exception e)
        {
            // Failures are logged rather than thrown, so a bad preview does not break the
            // blueprint update.
            Debug.LogException(e);
        }
    }

    [CanBeNull]
    private IDeconstructable ObjectToDelete()
    {
        Tile hovertile = mouseController.hovertile;
        if (hovertile != null)
        {
            // We can have multiple deconstructables per tile, so cycle through them with the variation button;
            List<IDeconstructable> onmytile = DeconstructableStuff.Where(wc => IsHoveringOver(wc, hovertile)).ToList();
            // With three objects on the tile and variation at 4, 4 % 3 = 1 picks the second one,
            // so the counter never needs wrapping.
            if (onmytile.Any())
                return onmytile[variation % onmytile.Count];
        }

        return null;
    }

    private bool IsHoveringOver([CanBeNull] IDeconstructable wc, [CanBeNull] Tile hovertile)
    {
        if (wc == null)
        {
            return false;
        }

        GameObject go = wc.DeconstuctableObject();
        if (go == null)
        {
            return false;
        }

        // Multi-tile objects count when any tile they cover is the hovered one.
        return tileEnumerator.GetCoveredTiles(go).Contains(hovertile);
    }

    public override GameObject CreateCursorObject()
    {
        // Each new cursor starts the cycle back at the first object on the tile.
        variation = 0;
        return new GameObject();
    }

    public override void Update()
    {
        // Increments once per press.
        if (Input.GetButtonDown("CycleVariation")) variation++;
    }
}
