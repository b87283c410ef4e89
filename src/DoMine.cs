/*
 * Marks mineable objects on player-owned tiles for mining when a selection is made with this tool,
 * by attaching a MiningJobCC set up from each object's mineableInfo. Without alt, it marks the
 * selected tiles' mineable objects. With alt, the type of the first mineable object found in the
 * selection becomes a template, and every mineable object of that type on a zone-free player tile
 * across the map is marked. MarkToMine skips objects that already have a mining job, so selecting
 * the same area again adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class DoMine : AbstractDo
{
    public override Texture2D CursorIcon()
    {
        return cursorRepo.mine;
    }

    public override string IconName()
    {
        return "Mine";
    }

    public override string ButtonID()
    {
        return "Mine";
    }

    public override void OnSelect(GameObject _go, IEnumerable<Tile> tiles)
    {
        // Null tiles and tiles not owned by the player are dropped, so mining is only ever ordered
        // inside the player's territory.
        IEnumerable<Tile> tilesInTerritory = tiles.Where(t => t != null && t.faction == Faction.Player);

        signalBus.Fire(new Signal.SoundEvent("PlaceZone"));

        if (inputUtil.alt())
        {
            GameObject firstMineable = tagRepo.ALLTHEOBJECTS.Where(o => o.CanBeMined())
                .FirstOrDefault(go =>
                    go != null && tilesInTerritory.Contains(TileManager.Get(go)));
            if (firstMineable != null)
            {
                ObjectType type = firstMineable.GetObjectType();
                // Unlike the plain branch, this match is not limited to the selection, but it does
                // exclude tiles that belong to a zone.
                foreach (GameObject gameObject in tagRepo.ALLTHEOBJECTS.Where(o => o.CanBeMined())
                    .Where(go => go != null && go.GetObjectType() == type && TileManager.Get(go)?.zone == null && TileManager.Get(go)?.faction == Faction.Player).ToList())
                {
                    MarkToMine(gameObject);
                }
            }
        }
        else
        {
            foreach (GameObject go1 in tagRepo.ALLTHEOBJECTS.Where(o => o.CanBeMined())
                .Where(go => go != null && tilesInTerritory.Contains(TileManager.Get(go))).ToList())
            {
                MarkToMine(go1);
            }
        }
    }

    public static void MarkToMine([NotNull] GameObject go)
    {
        if (go == null)
        {
            throw new ArgumentNullException(nameof(go));
        }

        // An existing MiningJobCC means the object is already marked; returning early keeps one
        // job per object.
        if (go.GetComponent<MiningJobCC>() == null)
        {
            MineableInfo info = go.GetObjectType().mineableInfo;
            // Object types without mineableInfo are left unmarked.
            if (info != null) go.AddComponentInject<MiningJobCC>().Init(info, go.GetObjectType());
        }
    }
}
