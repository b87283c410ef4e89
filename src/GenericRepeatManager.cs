/*
 * Runs registered callbacks over and over from a coroutine handed to WelmeraThreadDispatcher at
 * Start. Each pass takes a snapshot of the entries, spreads the calls over frames, and marks
 * entries whose owner GameObject has been destroyed for removal at the start of the next pass. It
 * times each call by entry name and logs the accumulated times at most every 20 seconds. After a
 * pass it waits until the interval, counted from when the pass began, has elapsed. Register and
 * Unregister change the live list, which the next pass picks up.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Environment = System.Environment;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

#endregion

public class GenericRepeatManager : MonoBehaviour {
    /// <summary>
    /// Static flag shared by every manager; while it is false, each entry reached in a pass is
    /// skipped with a one-frame yield instead of being run.
    /// </summary>
    public static bool active = true;
    [Inject] [NotNull] private ActiveSceneType sceneType;
    private float interval;
    private const float logInterval = 20f;
    private float lastLogTime;

    [NotNull] [ItemNotNull] private readonly List<Entry> entries = new List<Entry>();
    private string lastLogString = "?";
    /// <summary>
    /// Milliseconds spent per entry name since the last log, summed across entries sharing a name
    /// and cleared after each log.
    /// </summary>
    [NotNull] private Dictionary<string, float> timeSpent = new Dictionary<string, float>();

    /// <summary>
    /// Interval is the minimum time in seconds from the start of one pass to the start of the next.
    /// </summary>
    public GenericRepeatManager(float interval) {
        this.interval = interval;
    }


    private void Start() {
        WelmeraThreadDispatcher.Register(Dingy());
    }


    private class Entry {
        [NotNull] public Action action;
        [CanBeNull] public GameObject owner;
        /// <summary>
        /// Records whether an owner was given, so an owner that later compares equal to null
        /// because it was destroyed can be told apart from an entry registered without one.
        /// </summary>
        public bool hasOwner;
        [NotNull] [UsedImplicitly] public string name;
    }

    /// <summary>
    /// Duplicates are judged by action and owner only; a second call with a different name but the
    /// same action and owner is ignored.
    /// </summary>
    public void RegisterOnce([NotNull] Action _action, [CanBeNull] GameObject _owner, [NotNull] string _name) {
        if (!entries.Any(e => e.action == _action && e.owner == _owner))
            Register(_action, _owner, _name);
    }

    public void Register([NotNull] Action _action, [CanBeNull] GameObject _owner, [NotNull] string _name) {
        // Only the name is checked here; it is the key for timing and for name-based Unregister.
        if (_name == null) throw new ArgumentNullException(nameof(_name));
        entries.Add(new Entry {action = _action, owner = _owner, name = _name, hasOwner = _owner != null});
    }

    public void Unregister([CanBeNull] GameObject go, [CanBeNull] string _name) {
        // Owner comparison uses Unity's overloaded ==, so passing null also matches entries whose
        // owner has been destroyed. ToList copies the matches before any removal, so the list is
        // not changed while it is being enumerated.
        foreach (var removeme in entries.Where(e => e.name == _name && e.owner == go).ToList())
            entries.SafeRemove(removeme);
    }
    public void Unregister([NotNull] Action _action, [CanBeNull] GameObject go, [CanBeNull] string _name) {
        foreach (var removeme in entries.Where(e => e.action == _action && e.name == _name && e.owner == go).ToList())
            entries.SafeRemove(removeme);
    }

    public void Unregister([CanBeNull] GameObject go) {
        foreach (var removeme in entries.Where(e => e.owner == go).ToList()) entries.SafeRemove(removeme);
    }


    private IEnumerator Dingy() {
        // Delays the first pass by one frame after Start.
        yield return null;

        var toDelete = new List<Entry>();
        var current = new List<Entry>();
        while (true) {
            // Entries found with destroyed owners in the previous pass are removed only now,
            // outside the enumeration of the snapshot.
            foreach (var entry in toDelete)
                entries.SafeRemove(entry);
            toDelete.Clear();
            current.Clear();
            // The snapshot means actions registered during a pass wait for the next pass, and
            // unregistered ones may still run once in this pass.
            current.AddRange(entries);
            float starttime = Time.time;

            // Aims to finish a pass in about 30 frames: 45 entries give Ceil(1.5) = 2 per frame.
            // With zero entries the loop body never runs, so the zero divisor at the modulo below
            // is never used.
            int numPerFrame = Mathf.CeilToInt(entries.Count / 30f);

            int counter = 0;
            foreach (var entry in current) {
                if (!active) {
                    yield return null;
                    continue;
                }

                // Entries with a destroyed owner are not run; entries registered without an owner
                // always run.
                if (entry != null && entry.hasOwner && entry.owner == null) {
                    toDelete.Add(entry);
                }
                else {
                    // Environment.TickCount is in milliseconds, so the difference is the call's
                    // wall time with millisecond resolution.
                    int time = Environment.TickCount;
                    try {
                        entry.action();
                    }
                    catch (Exception e) {
                        Debug.LogException(e);
                    }

                    int time2 = Environment.TickCount;


                    float existingTime = timeSpent.ContainsKey(entry.name) ? timeSpent[entry.name] : 0;
                    timeSpent.AddReplace(entry.name, existingTime + time2 - time);
                }

                // Yields after the first entry and then after every numPerFrame-th one. With
                // numPerFrame 2 it yields after entries 0, 2, 4 and so on, 23 times for 45
                // entries.
                if (counter++ % numPerFrame == 0) 
                    yield return null;
            }

            float endTime = Time.time;
            // starttime was taken before the frame-spread calls, so time spent running the pass
            // counts against the interval.
            float remaining = interval - (endTime - starttime);
            // Logs at most every 20 seconds, never in the start scene, and only when something was
            // timed.
            if (Time.time > lastLogTime + logInterval && sceneType != ActiveSceneType.StartScene &&
                timeSpent.Any()) {
                lastLogTime = Time.time;
                // Each total is divided by the 20 second log interval and listed largest first,
                // one name per line.
                lastLogString = timeSpent.OrderByDescending(e => e.Value)
                    .Select(e => $"{e.Key}: {e.Value / logInterval}")
                    .Cat("\n");
                if (ActorWorkSystem.DebugTaskGenerationTime && Time.time > logInterval) {
                    foreach (var tse in timeSpent) {
                        // Flags names whose accumulated time since the last log is over 25 ms,
                        // with the count of live entries under that name.
                        if (tse.Value > 25)
                            Debug.LogException(new Exception(
                                $"Excessive task time for {tse.Key}: {tse.Value}ms [{entries.Count(x => x.name == tse.Key)} entries]"));
                    }
                }


                Debug.Log(lastLogString);
                timeSpent.Clear();
            }

            // Waits frame by frame until the interval has elapsed. If a pass took 0.4 s with a 1 s
            // interval, this waits about 0.6 s; if the pass overran, the next one starts at once.
            while (remaining > 0) {
                endTime = Time.time;
                remaining = interval - (endTime - starttime);
                yield return null;
            }
        }
    }
}
