/*
 * Draws editor gizmos that show which actor reserves which tile, item, actor or controller,
 * switched on by four inspector toggles on ReservationVisualizer. Each drawn object gets a cube
 * coloured by ReservedResources.ColorFor. When ReservedResources.ReservedByGameObject returns a
 * reserving actor, a line joins that actor to the object, raised slightly so it stays visible.
 * StuffTileVisualizer only holds three toggles and draws nothing.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

/// <summary>
/// Allows visualizing which resources are reserved by which actor
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject)]
public class ReservationVisualizer : MonoBehaviour
{
    [Inject, NotNull]
    TagRepo tagRepo;

    /// <summary>
    /// Each toggle enables one independent draw pass in OnDrawGizmos, so any combination can be
    /// shown at once.
    /// </summary>
    public bool
        Tiles,
        Items,
        Actors,
        AllControllers;

    /// <summary>
    /// Unity calls this while drawing gizmos in the editor, and only the passes whose toggle is set
    /// do any work.
    /// </summary>
    void OnDrawGizmos()
    {
        if (Tiles) DrawTiles();
        if (Items) DrawItems();
        if (Actors) DrawActors();
        if (AllControllers) DrawAllControllers();
    }

    /// <summary>
    /// Searches the scene for every MetaWorldObjectController on each gizmo pass. The 0.3-unit
    /// cubes set them apart from the 0.5-unit actor and item cubes.
    /// </summary>
    static void DrawAllControllers()
    {
        foreach (var mb in Object.FindObjectsOfType<MetaWorldObjectController>().NN())
        {
            if (mb == null) throw new System.NullReferenceException(nameof(mb));
            var o = mb.gameObject;
            Gizmos.color = ReservedResources.ColorFor(o);

            Gizmos.DrawCube(o.SafePosition() + Vector3.up, new Vector3(0.3f, 0.3f, 0.3f));

            var reservingActor = ReservedResources.ReservedByGameObject(o);
            if (reservingActor != null) Gizmos.DrawLine(reservingActor.SafePosition() + Vector3.up * 0.3f, o.SafePosition() + Vector3.up * 0.3f);
        }
    }

    /// <summary>
    /// Same scheme as DrawAllControllers, but for ActorCC components and with 0.5-unit cubes.
    /// </summary>
    static void DrawActors()
    {
        foreach (var mb in Object.FindObjectsOfType<ActorCC>().NN())
        {
            if (mb == null) throw new System.NullReferenceException(nameof(mb));

            var o = mb.gameObject;
            Gizmos.color = ReservedResources.ColorFor(o);

            Gizmos.DrawCube(o.SafePosition() + Vector3.up, new Vector3(0.5f, 0.5f, 0.5f));

            var reservingActor = ReservedResources.ReservedByGameObject(o);
            if (reservingActor != null) Gizmos.DrawLine(reservingActor.SafePosition() + Vector3.up * 0.3f, o.SafePosition() + Vector3.up * 0.3f);
        }
    }

    /// <summary>
    /// The only pass that needs the injected tagRepo, which is why it isn't static. Entries that
    /// are null or have no transform are skipped before anything is drawn.
    /// </summary>
    void DrawItems()
    {
        foreach (var o in tagRepo.Items)
        {
            Gizmos.color = ReservedResources.ColorFor(o);

            if (o == null || o.transform == null) continue;

            Gizmos.DrawCube(o.transform.position + Vector3.up, new Vector3(0.5f, 0.5f, 0.5f));
        
            var reservingActor = ReservedResources.ReservedByGameObject(o);
            if (reservingActor != null && reservingActor.transform != null) Gizmos.DrawLine(reservingActor.transform.position + Vector3.up * 0.3f, o.transform.position + Vector3.up * 0.3f);
        }
    }

    static void DrawTiles()
    {
        var tiles = TileManager.tiles;

        // GetUpperBound returns the last valid index, not the length, so the loops use <=; a 10x10
        // array gives 9 and visits indexes 0 through 9.
        int width = tiles.GetUpperBound(0);
        int height = tiles.GetUpperBound(1);
        for (var x = tiles.GetLowerBound(0); x <= width; x++)
        {
            for (var z = tiles.GetLowerBound(1); z <= height; z++)
            {
                var tile = tiles[x, z];
                Gizmos.color = ReservedResources.ColorFor(tile);

                Gizmos.DrawCube(tile, new Vector3(0.75f, 0.25f, 0.75f));
            
                var reservingActor = ReservedResources.ReservedByGameObject(tile);
                if (reservingActor != null && reservingActor.transform != null) Gizmos.DrawLine(reservingActor.transform.position + Vector3.up * 0.3f, tile + Vector3.up * 0.3f);
            }
        }
    }
}

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class StuffTileVisualizer : MonoBehaviour
{
    public bool
        ItemsOnTile,
        StuffOnTile,
        Reservation;
}
