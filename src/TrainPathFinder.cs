/*
 * Picks and refreshes a train's path to its next scheduled station. GenerateNewPath runs only when
 * the train has no path and a non-empty schedule. It tries the platforms in order, searches from
 * both start tracks to every platform endpoint and keeps the longest way. If no platform yields
 * one, SkipStation moves the target on and warns at most once a minute. RepathIfBlocked runs only
 * on an existing path and searches again, avoiding segments reserved by other trains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class TrainPathFinder
{
    [Inject, NotNull] Localization          localization;
    [Inject, NotNull] TrackNetworkManager   trackNetworkManager;
    [Inject, NotNull] SignalBus             signalBus;
    [Inject, NotNull] TrackSegmentManager   segmentManager;

    public void RepathIfBlocked([CanBeNull]in Train train)
    {
        // The call below binds to the private by-value overload, because the argument carries no
        // in modifier.
        if (train?.path==null) return; // repath if blocked, we are following a route
        RepathIfBlocked(train);
    }

    public void GenerateNewPath([CanBeNull] in Train train)
    {
        if (train == null || train.path!=null) return; // generate new path
        if (!train.GetSchedule().Any()       ) return; // generate new path, only if we have a schedule
        GenerateNewPath(train);
    }

    private void GenerateNewPath([NotNull]Train train)
    {
        // A schedule that shrank under the target index (a station lost on load) starts again at
        // its first stop, as Train does at the schedule end.
        if (train.targetStationIndex >= train.GetSchedule().Count) train.targetStationIndex = 0;
        // When this is false nothing changes, and the station isn't skipped either.
        if (CanGoToNextStation(train))
        {
            var nextStation = train.GetSchedule()[train.targetStationIndex];
            if (train.locomotive ==null) throw new NullReferenceException("locomotive");
            if (nextStation      ==null) throw new NullReferenceException("nextStation");
            if (nextStation.platforms == null) throw new NullReferenceException("nextStation.platforms ");
            // Leaves path null, so a later call tries again once the curve manager is ready.
            if(!train.curveManager.ready) return;
            foreach (var platform in nextStation.platforms)
            {
                List<List<TrackCC>> allWays = new List<List<TrackCC>>();
                // Both ends of the train are tried, because either may face the platform.
                foreach (var start in new[] { train.currentStartTrackStart,train.currentStartTrackEnd })
                foreach (var end in platform.Endpoints())
                {
                    if (end==null) throw new NullReferenceException("endpoint");
                    var way = trackNetworkManager.FindWay(start, end, platform.Midpoint());
                    if (way != null)
                        allWays.Add(way);
                }                
                if (allWays.Any())
                {
                    // The longest way wins: ways of 12 and 9 tracks give 12. Ties go to the larger
                    // Dist2 from the way's first track to the locomotive.
                    var bestWay = allWays.Where(p => p != null)
                        .OrderByDescending(p => p.Count)
                        .ThenByDescending(
                            p => p.First().NN("fp").Dist2(train.locomotive)
                        ).First().NN("?");
                    train.path = bestWay;

                    if(train.locomotive == null) throw new NullReferenceException("locomotive");
                    train.curveManager.InitializeFromPath(train.path,train.locomotive);
                    // The first platform with any way decides; later platforms aren't searched.
                    return;
                }
            }

            // Reached only when no platform produced a way.
            SkipStation(train);
        }
    }

    /// <summary>
    /// False when either start track is missing or the target equals the current station.
    /// </summary>
    static bool CanGoToNextStation([NotNull] in Train train)
        => train.currentStartTrackStart != null
           && train.currentStartTrackEnd != null
           && !(train.targetStationIndex == train.currentStationIndex)
            ;

    private void RepathIfBlocked([NotNull] Train train)
    {
        // Returns unless another train has reserved one of the next 3 segments.
        if(!train.curveManager.NextSegments(3).Any(s => s!=null && s.ReservedByOtherTrain(train))) return; // case 2: TrainIsInFrontOfUs
        if (CanGoToNextStation(train))
        {
            // A guard against a schedule that shrank under the target index.
            if (train.targetStationIndex >= train.GetSchedule().Count) return;
            var nextStation = train.GetSchedule()[train.targetStationIndex];
            if (nextStation               == null) throw new NullReferenceException("nextStation");
            if (nextStation.platforms     == null) throw new NullReferenceException("nextStation.platforms ");
            if (!train.curveManager.ready) return;
            foreach (var platform in nextStation.platforms)
            foreach (var endpoint in platform.Endpoints())
                {
                    if(train.locomotive==null) throw new NullReferenceException("locomotive");
                    // The search starts from the track 5 behind the locomotive's position.
                    var start = train.curveManager.curvePoints.LastTrack(train.locomotive.relativePosition-5);
                    if (start != null)
                    {
                        if(endpoint                        == null) throw new NullReferenceException("endpoint"               );
                        var way =
                            trackNetworkManager.FindWay(start, endpoint, platform.Midpoint(), 
                                    arg => OnUsableSegment(arg, train));
                        // Each successful search replaces path and reinitialises the curve, so the
                        // last endpoint with a way decides.
                        if (way != null)
                        {
                            train.path = way;
                            if(train.locomotive==null) throw new NullReferenceException("locomotive");
                            train.curveManager.InitializeFromPath(train.path,train.locomotive);
                        }
                    }

                    
                }
        
        }
    }

    void SkipStation([NotNull] in Train train)
    {
        if (train == null) throw new ArgumentNullException(nameof(train));
        // Time.time gating keeps each train's route-failure message to at most one per 60 seconds.
        if (Time.time > train.lastWarning + 60)
        {
            signalBus.Fire(new Signal.EventHappened(
                localization.Get("Message.TrainRouteFail", new[]{train.GetSchedule()[train.targetStationIndex].NN("?").GetName()}),
                "Logistics",
                train.locomotive!=null?train.locomotive.gameObject:null,
                train.locomotive!=null?train.locomotive.GetTile():null,
                MessageInfo.EJingle.Neutral)
            );
            train.lastWarning = Time.time;
        }

        // Wraps around: with 3 stops, index 2 becomes 0.
        train.targetStationIndex = (train.targetStationIndex + 1) % train.GetSchedule().Count;
    }

    /// <summary>
    /// A null node is unusable, and a node with no segment is usable. A segment not found among its
    /// neighbours' neighbours counts as usable. Otherwise it is usable only when no other train has
    /// reserved it.
    /// </summary>
    bool OnUsableSegment([CanBeNull]in TrackNode arg,[NotNull]in Train train)
    {
        if (arg == null) return false;
        var segment = segmentManager.GetSegment(arg.track);
        if (segment == null) return true;

        if (!segmentManager
            .ConnectedSegments(segment)
            .SelectMany(segmentManager.ConnectedSegments)
            .Contains(segment)) return true;

        return !segment.ReservedByOtherTrain(train);
    }
}
