/*
 * Implements the grove-zone tool, which reuses the farm tool's tile rule and drag-start zone
 * lookup but creates a GroveZoneCC. Holding alt logs the availability and reservation of items on
 * the selected tiles and returns. The overlay colours qualifying tiles by the parity of their
 * coordinates.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DoGrove : DoFarm
{
    public override string IconName()
    {
        return "tree";
    }

    public override string ButtonID()
    {
        return "Grove";
    }

    public override Texture2D CursorIcon()
    {
        return cursorRepo.zone;
    }

    public override System.Func<Tile, Color> TileValidColor()
    {
        return TileToColor;
    }

    public override void OnSelect(GameObject go, System.Collections.Generic.IEnumerable<Tile> _tiles)
    {
        var validTiles = _tiles.ToList();
        // Checked before the sound plays, so the debug logging stays silent.
        if (inputUtil.alt())
        {
            foreach (var tile in validTiles)
            {
                foreach (var o in tile.itemsOnTile)
                {
                    Debug.Log($" {o} av={o.Available()} rby={o.ReservedBy()}");
                }
            }

            return;
        }

        signalBus.Fire(new Signal.SoundEvent("PlaceZone"));
        var startdragtile = TileManager.Get(DragProcessor.startdragpos);
        // Same nearest-tile substitution as DoFarm: a start tile outside the selection is swapped
        // for the closest selected tile.
        if (startdragtile != null && !validTiles.Contains(startdragtile))
        {
            startdragtile = validTiles.Where(t => t != null)
                                      .OrderBy(t =>
                                          t.Dist2(startdragtile))
                                      .FirstOrDefault();
        }

        var existingZone = startdragtile?.zone;

        zoneManager.CreateOrExpandZone<GroveZoneCC>(validTiles, existingZone);
    }

    /// <summary>
    /// Qualifying tiles where both coordinates are even, such as (4,6), show as buildable. Others,
    /// such as (4,5), show as a warning. Because C# keeps the sign in %, -4 counts as even and -3
    /// as odd.
    /// </summary>
    private Color TileToColor([CanBeNull] Tile t)
    {
        if (buildableOverlay == null)
        {
            // Returns black when there is no overlay to take colours from.
            return Color.black;
        }

        if (t != null && t.IsFertile && t.faction == Faction.Player && t.CanPlaceZone)
        {
            if (t.x % 2 == 0 && t.y % 2 == 0)
            {
                return buildableOverlay.Buildable;
            }

            return buildableOverlay.WarnBuildable;
        }

        return buildableOverlay.UnBuildable;
    }
}
