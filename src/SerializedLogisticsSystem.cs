/*
 * Saves the logistics job manager's activated jobs as JSON strings and restores them, rebuilding
 * both the job list and the item-to-job lookup.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class SerializedLogisticsSystem {
    [Inject] [NotNull] private LogisticsJobManager logisticsJobManager;
    public string[] activeJobs;

    public SerializedLogisticsSystem Serialize()
    {
        activeJobs = logisticsJobManager.ActivatedJobs.Select(JsonUtility.ToJson).ToArray();
        return this;
    }

    public IEnumerator Deserialize()
    {
        // Clearing first makes loading replace the current jobs rather than merge with them; the
        // iterator does all its work before its single yield break.
        logisticsJobManager.ActivatedJobs.Clear();
        logisticsJobManager.logisticsJobsForItems.Clear();
        if (activeJobs != null)
        {
            foreach (string serializedJob in activeJobs)
            {
                // Each job is parsed separately, so a bad entry is logged and skipped without
                // stopping the rest. Jobs without an item are dropped.
                try
                {
                    LogisticsJob job = JsonUtility.FromJson<LogisticsJob>(serializedJob);
                    if (job == null)
                    {
                        throw new NullReferenceException("job");
                    }

                    if (job.item != null)
                    {
                        logisticsJobManager.ActivatedJobs.Add(job);
                        logisticsJobManager.logisticsJobsForItems.Add(job.item, job);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(new Exception("Error deserializing job", e));
                }
            }
        }

        yield break;
    }
}
