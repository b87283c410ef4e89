/*
 * Runs a repeating coroutine, registered at Start, that about once a second cancels activated jobs
 * that have become invalid, generates candidate jobs and activates the ones not already tracked. A
 * candidate pairs an item that a client provides with the best-ranked path whose end wants that
 * item's type. Each activated job is kept both in ActivatedJobs and in logisticsJobsForItems under
 * its item, and RemoveActivatedJob takes it out of both. Callers pull next legs through
 * RequestAvailableSegments and report each finished leg with FinalizeSegment, which ends and drops
 * the job's front segment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true, null, null, 11, false)]
public class LogisticsJobManager : MonoBehaviour
{
    [Inject] [NotNull] LogisticsSystem logisticsSystem;
    [Inject] [NotNull] public LogisticsConveyorConnectionFinder logisticsConveyorConnectionFinder;
    [Inject, NotNull, ItemNotNull] List<ILogisticsClient> logisticsClients;
    /// <summary>
    /// A job is added here only together with its entry in logisticsJobsForItems.
    /// </summary>
    [NotNull, ItemNotNull] public readonly List<LogisticsJob> ActivatedJobs = new List<LogisticsJob>();

    /// <summary>
    /// Lets GetJobs skip items that already have an activated job.
    /// </summary>
    [NotNull] public Dictionary<GameObject, LogisticsJob> logisticsJobsForItems = new Dictionary<GameObject, LogisticsJob>();

    [NotNull]
    public IEnumerator GetJobs([NotNull] List<LogisticsJob> jobs)
    {
        // Holds item types that no path end wanted for the current client, so later items of the
        // same type skip the path scan. It is cleared for each client.
        var checkedTypes = new List<ObjectType>();
        // Iterates over a snapshot because the injected list may change while the coroutine is
        // suspended at a yield.
        foreach (var from in logisticsClients.ToList())
            if (from != null && !from.IsNull())
            {
                var fromtime = Environment.TickCount;
                var paths = logisticsSystem
                    .GetPathsStartingFrom(from)
                    .Where(p => p.To() != null
                                && p.Count > 1
                                && p.To().RequestingFromLogisticsSystem()
                                && p.To().GetPriority() >= 0)
                    .OrderBy(p => p.To().GetPriority())
                    .ThenBy(p => p.Count)
                    .ThenBy(r => Random.value)
                    .ToList();

                if (paths.Any())
                {
                    checkedTypes.Clear();
                    foreach (var item in from.ProvidedItems().AvailableElements())
                    {
                        if (item == null) continue;

                        var itemtype = item.GetObjectType();

                        if (checkedTypes.Contains(itemtype)) continue;

                        if (logisticsJobsForItems.ContainsKey(item)) continue;

                        var wanted = false;
                        foreach (var path in paths)
                        {
                            var last = path.To();
                            if (last == null) continue;
                            if (last.IsNull()) continue;
                            if (path.Any(e => e == null || e.IsNull())) continue;
                            if (last.WantsToHave(itemtype, true))
                            {
                                // wanted is set before the validity check, so a type whose job
                                // turns out invalid is not added to checkedTypes, and the loop
                                // moves on to the next path.
                                wanted = true;
                                var job = new LogisticsJob(path, item);
                                if (job.JobInvalid()) continue;
                                jobs.Add(job);
                                // Only the first acceptable path is used, giving at most one job
                                // per item per pass.
                                break;
                            }
                        }

                        if (!wanted) checkedTypes.Add(itemtype);
                    }

                    var totime = Environment.TickCount;
                    
                    JobGenerationTimeTracker.Track("LogisticsJobManager.Generate", totime - fromtime);

                    // Clients with no usable paths cause no yield, so several of them can be
                    // handled in one frame.
                    yield return null;
                }
            }
    }

    [CanBeNull, Pure]
    public LogisticsJob GetActiveJob([NotNull] GameObject item)
    {
        // The annotation marks the result as possibly null when the item has no job.
        return logisticsJobsForItems.SafeGetByKey(item);
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<LogisticsJobSegment> RequestAvailableSegments()
    {
        // Lazy query, so ActivatedJobs is read each time the caller enumerates the result.
        return ActivatedJobs
               .Select(LogisticsExt.NextSegment)
               .Where(LogisticsExt.SegmentAvailable);
    }

    void Start()
    {
        WelmeraThreadDispatcher.Register(ActivateJobs());
    }

    IEnumerator ActivateJobs()
    {
        // The first pass is deferred by one frame.
        yield return null;
        // Unity's overloaded equality makes this false once the component is destroyed, which ends
        // the loop.
        while (this != null)
        {
            ClearInvalidJobs();
            yield return null;
            var jobs = new List<LogisticsJob>();
            var getJobs = GetJobs(jobs);

            while (getJobs.MoveNext()) yield return null;

            foreach (var job in jobs)
            {
                // While the repeat manager is inactive, candidates are skipped one per frame and
                // are not retried, because the list is rebuilt on the next pass.
                if (!GenericRepeatManager.active)
                {
                    yield return null;
                    continue;
                }
                yield return null;
                if (job == null) continue;
                if (job.JobInvalid()) continue;
                if (!LogisticsExt.JobAvailable(job)) continue;
                // Without this check, the Dictionary.Add below would throw for an item that is
                // already tracked.
                if (ActivatedJobs.FirstOrDefault(j => j.item == job.item) != null) continue;
                logisticsJobsForItems.Add(job.item, job);
                ActivatedJobs.Add(job);
            }

            // Waits about one second of game time before the next pass.
            var time = Time.time + 1f;
            while (Time.time < time) yield return null; // this is like WaitForSeconds, but it doesn't generate more garbage.
        }
    }

    void ClearInvalidJobs()
    {
        #region Clear Invalid Activated jobs
        var fromtime = Environment.TickCount;

        // The query is copied to a list because CancelJob removes from ActivatedJobs during the
        // loop.
        foreach (var job in ActivatedJobs.Where(j => j.JobInvalid()).ToList())
        {
            CancelJob(job);
        }

        var totime = Environment.TickCount;
        JobGenerationTimeTracker.Track("LogisticsJobManager.ClearInvalid", totime - fromtime);
        #endregion
    }

    public void FinalizeSegment([NotNull] GameObject item)
    {
        if (item == null)
        {
            Debug.LogException(new Exception("item is null"));
            return;
        }
        // SingleOrDefault throws if two activated jobs share the same item.
        var job = ActivatedJobs.SingleOrDefault(j => j.item == item);
        if (job == null)
        {
            Debug.LogError("No job found for " + item.name);
            return;
        }
        if (job.elements.Count > 0)
        {
            job.elements[0].NN("Current Segment").End();
            job.elements.RemoveAt(0);
        }

        // A job with no segments left is finished. Otherwise the item is reserved again for the
        // next leg.
        if (job.elements.Count == 0)
        {
            RemoveActivatedJob(job);
        }
        else
            ExtGameObjectReservation.Reserve(job, item);
    }

    void RemoveActivatedJob([NotNull] LogisticsJob job)
    {
        if (logisticsJobsForItems.ContainsKey(job.item))
        {
            var first = job.FirstSegment;
            // The first segment frees the item only when the item's reservation is held by that
            // segment or by the job itself.
            if (first != null && (job.item.ReservedBy<GameObject>() == first || job.item.ReservedBy<GameObject>() == job))
            {
                first.Free(job.item);
            }
            logisticsJobsForItems.Remove(job.item);
        }
        ActivatedJobs.Remove(job);
    }

    [CanBeNull]
    public LogisticsJob GetJobForItem([NotNull] GameObject go)
    {
        return go == null ? null : ActivatedJobs.FirstOrDefault(a => a.item == go);
    }

    public void CancelJob([CanBeNull] LogisticsJob segmentJob)
    {
        if (segmentJob != null && ActivatedJobs.Contains(segmentJob))
        {
            RemoveActivatedJob(segmentJob);
        }
        else
        {
            // Also reached when segmentJob is null.
            Debug.LogWarning("Job to cancel not activatad");
        }
    }

    public void ProcessDestruction([NotNull] ILogisticsClient deleted)
    {
        // Cancels every job that has a segment touching the deleted client or a missing endpoint.
        // The list is copied first because CancelJob mutates ActivatedJobs.
        foreach (var job in ActivatedJobs.Where(j => j.elements.Any(e =>
                                                                        e == null ||
                                                                        e.from == deleted ||
                                                                        e.to == deleted ||
                                                                        e.from == null ||
                                                                        e.to == null)).ToList()
        )
        {
            CancelJob(job);
        }
    }
}
