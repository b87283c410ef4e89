/*
 * Creates a pasture zone over the selected tiles, or grows one, and inherits its other behaviour
 * from DoFarm.
 */
using System.Collections.Generic;
using System.Linq;

public class DoPasture : DoFarm
{
    public override string IconName()
    {
        return "Pasture";
    }

    public override string ButtonID()
    {
        return "Pasture";
    }

    public override void OnSelect(UnityEngine.GameObject go, IEnumerable<Tile> _tiles)
    {
        List<Tile> tiles = _tiles.ToList();

        // The zone under the drag's start tile, if any, is the one to extend.
        ZoneCC master = TileManager.Get(DragProcessor.startdragpos)?.zone;
        signalBus.Fire(new Signal.SoundEvent("PlaceZone"));
        zoneManager.CreateOrExpandZone<PastureZoneCC>(tiles, master);
    }
}
