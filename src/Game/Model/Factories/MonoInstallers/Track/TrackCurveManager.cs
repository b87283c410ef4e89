/*
 * Follows one train's progress along a planned route. It keeps the ordered list of route tracks,
 * the curve points built from them and the distance travelled, and uses these to reserve track
 * segments and to look for red semaphores ahead. InitializeFromPath sets up a route, then Advance
 * is called with the distance moved; Advance trims passed tracks from the front and refreshes
 * reservations when they change. Reserved segments list the train among their reserving trains,
 * which semaphores read. Curve points survive Unity serialization as a JSON string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Game.Model.Factories.MonoInstallers.Track
{
  [Bind(Bind.From.New, Bind.As.Transient, true)]
  [Serializable]
  public class TrackCurveManager : ISerializationCallbackReceiver
  {
    [Inject]
#pragma warning disable 649
    [NotNull]
    private TrackUtil trackUtil;

    [Inject]
    [NotNull]
    private TrackSegmentManager segmentManager;
#pragma warning restore 649

    [NonSerialized]
    [Inject]
    [NotNull]
    public TrackCurvePoints curvePoints;

    [NonSerialized]
    [NotNull]
    public Train train;

    /// <summary>
    /// Route tracks not yet trimmed, front first. Advance keeps the last five tracks passed at the
    /// front of this list.
    /// </summary>
    [NonSerialized]
    [NotNull]
    private List<TrackCC> tracksReserved = new List<TrackCC>();

    [CanBeNull]
    private List<TrackSegment> reservedSegments;

    [SerializeField]
    public bool initialized;

    public bool ready;

    /// <summary>
    /// Starts true so that the first Advance reserves segments.
    /// </summary>
    private bool reservedSegmentsDirty = true;
    
    private const int TrainLength = 5;
    
    private float distanceOnPath;
    
    [CanBeNull]
    private TrackCC currentTrack;

    [CanBeNull]
    public TrackCC CurrentTrack() => currentTrack;

    public void Clear()
    {
      distanceOnPath = 0f;
      curvePoints.Clear();
      currentTrack = null;
      tracksReserved = new List<TrackCC>();
      ready = true;
      initialized = true;
    }

    [Inject]
    private void Init()
    {
      // Skipped when the object was restored already initialized, so injection after
      // deserialization does not wipe the route.
      if (!initialized)
        Clear();
    }

    [NotNull]
    private IEnumerable<TrackCC> GetCoveredTracks(int lookAhead) => tracksReserved.Take(TrainLength + lookAhead);

    [NotNull]
    private IEnumerable<SubTile> GetCoveredTiles(int lookAhead)
    {
      // Uses the tiles of the first TrainLength+lookAhead route tracks; with no route left, it
      // falls back to the tiles under the train's wagons.
      return tracksReserved.Any()
        ? GetCoveredTracks(lookAhead)
          .Where(e => e != null)
          .Select(e => e.SubTile)
        : (train ?? throw new NullReferenceException("train")).wagons
          .Where(e => e != null)
          .Select(e => e.SubTile);
    }

    public bool NextSemaphoreRed(int lookAhead)
    {
      // Skips the first three covered tiles, then checks each consecutive pair for a semaphore on
      // the earlier tile whose front tile is the later one. Any such semaphore that does not let
      // this train pass counts as red.
      var segmentSubTiles = GetCoveredTiles(lookAhead).Skip(3).ToList();

      for (var i = 1; i < segmentSubTiles.Count; i++)
      {
        var tile = segmentSubTiles.ElementAt(i - 1);
        var semaphoreLookTile = segmentSubTiles.ElementAt(i);

        if (tile == null || semaphoreLookTile == null)
          continue;

        var semaphore = tile.tile.semaphores.FirstOrDefault(s => s != null && s.frontTile == semaphoreLookTile);

        if (semaphore != null && !semaphore.Green(train))
          return true;
      }

      return false;
    }

    public bool CanAdvance(float relativePosition)
    {
      // Leaves half a unit of margin before the path end; e.g. with length 10, advancing is
      // allowed below 9.5.
      return relativePosition < curvePoints.length - 0.5f;
    }

    private void InitialiseToPosition(out float relativePosition, Vector3 position)
    {
      // Picks the curve point nearest to the position by squared distance and returns its distance
      // along the path; First throws when there are no points.
      var closest = curvePoints.points
        .Where(e => e != null)
        .OrderBy(p => ExtGeometry.Dist2(p.pos, position))
        .First();

      if (closest == null)
        throw new ArgumentNullException(nameof(closest));

      relativePosition = curvePoints.distance[closest];
    }

    public void Advance(ref float relativePosition, float amount)
    {
      var lastTrack = currentTrack
        ? currentTrack
        : curvePoints.CurrentTrack(distanceOnPath);

      relativePosition += amount;
      distanceOnPath = relativePosition;

      currentTrack = curvePoints.CurrentTrack(distanceOnPath);

      if (currentTrack != lastTrack)
      {
        // Trims passed tracks so the track just left ends up at index 4. For example, if it was at
        // index 7, cY is 2 and three entries are removed; indexes below 5 remove nothing.
        var cY = tracksReserved.IndexOf(lastTrack) - TrainLength;
        if (cY != -1)
          for (var i = 0; i <= cY; i++)
          {
            tracksReserved.RemoveAt(0);
            reservedSegmentsDirty = true;
          }
      }

      if (relativePosition > curvePoints.length)
        relativePosition = curvePoints.length;

      // Reserving with one segment ahead holds two segments.
      if (reservedSegmentsDirty) ReserveSegments(1);
    }

    public bool Arrived(float relativePosition, float epsilon = 0)
    {
      // Uses the same half-unit margin as CanAdvance, widened by epsilon, and returns false on an
      // empty path.
      return curvePoints.length > 0f && relativePosition > curvePoints.length - 0.5f - epsilon;
    }

    public void InitializeFromPath([NotNull] List<TrackCC> path, [NotNull] LocomotiveCC locomotive)
    {
      if (path == null)
        throw new ArgumentNullException(nameof(path));

      if (locomotive == null)
        throw new ArgumentNullException(nameof(locomotive));
      
      Clear();

      tracksReserved = path.ToList();

      if (trackUtil == null)
        throw new NullReferenceException("trackUtil");

      var trackpoints = trackUtil.PathToTrackpoints(path);

      foreach (var point in trackpoints)
        curvePoints.AddPoint(point);

      // When the train must turn, it starts from its last wagon so the path is followed from that
      // end.
      InitialiseToPosition(out locomotive.relativePosition,
        TrainRequiresTurning() ? train.wagons.Last().SafePosition() : locomotive.SafePosition());
      currentTrack = curvePoints.CurrentTrack(distanceOnPath);

      if (train.locomotive != null)
        train.locomotive.CheckAfterReset();
    }

    public void TryReinitTrack()
    {
      currentTrack = curvePoints.CurrentTrack(distanceOnPath);
    }

    public void ReserveSegments(int segmentsAhead = 0)
    {
      UnreserveSegments();

      // Releases the previous set first, then reserves segmentsAhead+1 segments over the covered
      // tracks with a one-track look-ahead.
      reservedSegments = NextSegments(segmentsAhead + 1, 1).ToList();
      foreach (var segment in reservedSegments)
        segment.GetReservingTrains().Add(train);
      
      reservedSegmentsDirty = false;
    }
    
    public void SetReservationDirty() => reservedSegmentsDirty = true;
    
    [NotNull]
    [ItemNotNull]
    public IEnumerable<TrackSegment> NextSegments(int segments, int lookAheadTiles = 1)
    {
      // Take applies after the segment lookup, so the count limits segments, not tiles.
      return segmentManager.GetSegments(GetCoveredTiles(lookAheadTiles)).Take(segments);
    }

    public void UnreserveSegments()
    {
      if (reservedSegments != null)
      {
        foreach (var segment in reservedSegments)
        {
          segment.GetReservingTrains().SafeRemove(train);
        }
      }
    }

    private bool TrainRequiresTurning()
    {
      if (train == null)
        throw new NullReferenceException("locomotive.train");
      
      InitialiseToPosition(out var locoInitial, train.locomotive.SafePosition());
      
      InitialiseToPosition(out var lastWagonInitial, train.wagons.Last().SafePosition());
      
      // The locomotive lying closer to the path start than the last wagon means the train faces
      // away from the route.
      return locoInitial < lastWagonInitial;
    }
    
    [SerializeField] string _curvePoints;
    
    /// <summary>
    /// Curve points are stored as JSON. OnAfterDeserialize injects dependencies first and then
    /// rebuilds the points.
    /// </summary>
    public void OnBeforeSerialize()
    {
      _curvePoints = JsonUtility.ToJson(curvePoints);
    }

    public void OnAfterDeserialize()
    {
      this.Inject();
      curvePoints = JsonUtility.FromJson<TrackCurvePoints>(_curvePoints).NN();
    }
  }
}
