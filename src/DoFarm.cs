/*
 * Implements the farm-zone tool. Tiles qualify when they are fertile, owned by the player and
 * allow zones. On selection it finds the zone at the drag start (or at the nearest selected tile)
 * and asks the zone manager to create or expand a FarmZoneCC over the selected tiles. Holding
 * control instead logs reservation and item counts of the first tile and changes nothing.
 */
using System;
using System.Linq;
using UnityEngine;
using Zenject;

public class DoFarm : AbstractZoneDo
{
    public override string IconName()
    {
        return "Farm";
    }

    public override string ButtonID()
    {
        return "Farm";
    }

    public override Texture2D CursorIcon()
    {
        return cursorRepo.zone;
    }

    public override Func<Tile, bool> TileValidBool()
    {
        return t => t != null && t.IsFertile && t.faction == Faction.Player
                                              && t.CanPlaceZone;
    }

    public override void OnSelect(GameObject go, System.Collections.Generic.IEnumerable<Tile> _tiles)
    {
        var validTiles = _tiles.ToList();
        // If the drag began outside the selection, the nearest selected tile by squared distance
        // is used instead. For example, a start at (0,0) with tiles at (2,0) and (0,1) picks
        // (0,1).
        var startdragtile = TileManager.Get(DragProcessor.startdragpos);
        if (startdragtile != null && !validTiles.Contains(startdragtile))
        {
            startdragtile = validTiles.Where(t => t != null)
                                      .OrderBy(t =>
                                          t.Dist2(startdragtile))
                                      .FirstOrDefault();
        }

        // Null when no start tile was found or that tile has no zone.
        var existingZone = startdragtile?.zone;

        if (inputUtil.control())
        {
            Debug.Log($"_tiles.First().reservationCount = {_tiles.First()?.reservationCount}");
            Debug.Log($"_tiles.First()?.reservationCountHarbour = {_tiles.First()?.reservationCountHarbour}");
            Debug.Log($"_tiles.First()?.itemsOnTile.Count() = {_tiles.First()?.itemsOnTile.Count()}");
            return;
        }

        signalBus.Fire(new Signal.SoundEvent("PlaceZone"));

        zoneManager.CreateOrExpandZone<FarmZoneCC>(validTiles, existingZone);
    }
}
