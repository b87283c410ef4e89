/*
 * Rotates a sprinkler building continuously and, on each EverySecondSecond signal, adds water to
 * farmland on the tiles around it; the subscription made during injection is removed by Dispose.
 */
using System;
using System.Linq;
using Base;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Base
{
  [Serializable]
  public class WaterSprinklerCC : BuildingCC<WaterSprinklerInfo>, IDisposable, IDeconstructable
  {
    [NotNull]
    [ItemNotNull]
    Tile[] tiles = new Tile[0];

    [Inject]
    [NotNull]
    TileEnumerator tileEnumerator;

    float rot;

    const float rotSpeed = 45;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
      base.InjectFrom(injectionFastPath);

      tileEnumerator = injectionFastPath.tileEnumerator;

      signalBus.Subscribe<Signal.EverySecondSecond>(Sprinkle);
    }

    void Start()
    {
      if (this == null)
        throw new NullReferenceException("this");

      var tile = this.GetTile();
      if (tile == null)
        throw new NullReferenceException(nameof(tile));

      if (type == null)
        throw new NullReferenceException(nameof(type));

      // Until Start fills this from type.Area, tiles is empty and Sprinkle does nothing.
      tiles = tileEnumerator.TilesAroundSquare(tile, type.Area).ToArray();
    }

    void Update()
    {
      if (this != null && transform != null)
        transform.rotation = Quaternion.Euler(0, rot += Time.deltaTime * rotSpeed, 0);
    }

    void Sprinkle()
    {
      if (this != null)
      {
        // Tiles without farmland are skipped; each remaining farm gets 0.1 water per signal.
        foreach (var farm in tiles.Select(tile => tile.farmLand).Where(farm => farm != null))
          farm.AddWater(0.1f);
      }
    }

    public void Dispose()
    {
      signalBus.TryUnsubscribe<Signal.EverySecondSecond>(Sprinkle);
    }
  }
}
