/*
 * Represents one placed track piece. It reports to the track network and the count signal on start
 * and destroy, resolves which tiles and sub-tile it occupies, and turns its type's relative path
 * points into world-space points that trains follow. InjectFrom must supply the network and
 * segment managers before Start runs, or it throws. The sub-tile and translated points are
 * computed once and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Game.Model.Factories.MonoInstallers.Track
{
  public class TrackCC : BuildingCC<TrackInfo>
  {
    [Inject]
    [NotNull]
#pragma warning disable 649
    [ItemNotNull]
    private List<TrainWagonCC> trainWagonCollection;

    [Inject]
    [NotNull]
    private TrackNetworkManager networkManager;

    [Inject]
    [NotNull]
    private TrackSegmentManager segmentManager;
#pragma warning restore 649

    private SubTile _SubTile;

    private TrackPoint[] _translatedPoints;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
      base.InjectFrom(injectionFastPath);
      trainWagonCollection = injectionFastPath.trainWagonCollection;
      if (injectionFastPath.trackNetworkManager == null)
        throw new NullReferenceException("injectionFastPath.trackNetworkManager");
      networkManager = injectionFastPath.trackNetworkManager;

      if (injectionFastPath.trackSegmentManager == null)
        throw new NullReferenceException("injectionFastPath.trackSegmentManager");
      segmentManager = injectionFastPath.trackSegmentManager;
    }

    private void Start()
    {
      // The count signal and network registration are mirrored in OnDestroy, which tolerates
      // missing dependencies.
      signalBus.Fire<Signal.TrackCountChanged>();
      networkManager.Register(this);
    }
        
    public bool IsReserved()
    {
      // Looks up segments for the cached sub-tile field and reports true if any of them is
      // reserved, logging the count and the result.
      var segments = segmentManager.GetSegments(new[] {_SubTile});
      Debug.Log($"segments.Count = {segments.Count()}");
      var reserved = segments.Any(s => s.IsReserved());
      Debug.Log($"reserved = {reserved}");
      return reserved;
    }

    private void OnDestroy()
    {
      signalBus?.Fire<Signal.TrackCountChanged>();

      if (networkManager != null)
        networkManager.Unregister(this);
    }

    public SubTile SubTile
    {
      get
      {
        if (this == null)
          throw new NullReferenceException("this");

        // A first connection with y above 0.5 selects the high sub-tile, e.g. (0, 1, 1) gives
        // SubTileHigh; the result is cached after the first read.
        return _SubTile ?? (_SubTile = type.Connections[0].y > 0.5f
                 ? this.GetTileNotNull().SubTileHigh
                 : this.GetTileNotNull().SubTileLow);
      }
    }

    [NotNull]
    public IEnumerable<Tile> ConnectedTiles =>
      type.Connections
        .Select(c =>
        {
          if (this != null && transform != null)
          {
            // Each connection offset is rotated with the track and added to its position, and a
            // destroyed component yields null for that entry.
            var pos = transform.SafePosition() + transform.SafeRotation() * c;
            return TileManager.Get(in pos);
          }

          return null;
        });

    [NotNull]
    public TrackPoint[] TranslatedPoints
    {
      get
      {
        if (_translatedPoints == null)
        {
          if (this == null)
            throw new NullReferenceException("this");

          if (transform == null)
            throw new NullReferenceException(nameof(transform));

          // Points are lifted 1/12 unit and built only once, so later moves or rotations of the
          // transform do not update them.
          _translatedPoints = type.Points.Select(p => new TrackPoint(
            transform.position + transform.rotation * p + Vector3.up / 12,
            this)).ToArray();

          return _translatedPoints;
        }

        return _translatedPoints;
      }
    }

    [CanBeNull]
    public TrainWagonCC WagonOnTrack() => trainWagonCollection.FirstOrDefault(x =>
    {
      // A wagon counts as on this track when TileManager maps both to the same tile object,
      // compared by reference.
      Component wagon = x;
      var wagonTile = TileManager.Get(in wagon);
      Component self = this;
      return (object) wagonTile == TileManager.Get(in self);
    });

    public override string ToString() => $"({this.GetTile()} {objectType.name})";
  }
}
