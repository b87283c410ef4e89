/*
 * Holds the configuration of a track piece type: path points, connection offsets, semaphore and
 * curve flags, and whether placed pieces can be removed.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Model.Factories.MonoInstallers.Track
{
  [Documentation("A track piece.", DocumentationAttribute.EInfoType.Building)]
  public class TrackInfo : BuildingInfo
  {
    [NotNull]
    [Documentation("Relative points along which the trains will move.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3[] Points;

    [NotNull]
    [Documentation("Relative position of two tiles which this track connects.", DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3[] Connections;

    [Documentation("Can place a semaphore above this track.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool CanPlaceSemaphore;

    [Documentation("Is a curve.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Curve;

    [Documentation("Deconstructable.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Deconstructable = true;

    /// <summary>
    /// Deconstructable, true by default, selects DeconstructableTrackCC for placed pieces;
    /// otherwise a plain TrackCC is created.
    /// </summary>
    public override Type InstantiationType => Deconstructable
      ? typeof(DeconstructableTrackCC)
      : typeof(TrackCC);
  }
}
