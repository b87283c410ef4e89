/*
 * Queues actions in a static thread-safe queue and runs all of them when Execute is called.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public static class DelayedDeserializationBehaviour
{
    [JetBrains.Annotations.NotNull]
    private static readonly ConcurrentQueue<System.Action> actions = new ConcurrentQueue<System.Action>();

    public static void Execute()
    {
        // Draining continues until the queue is empty, so actions enqueued by running actions also
        // run in this call. An exception in one action is logged, and the remaining actions still
        // run.
        while (actions.Any())
        {
            try
            {
                System.Action a;

                if (actions.TryDequeue(out a))
                {
                    a();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(new System.Exception("Error in delayed deserialization behavior", e));
            }
        }
    }

    public static void Schedule([JetBrains.Annotations.NotNull] System.Action a)
    {
        if (a == null)
        {
            throw new ArgumentNullException(nameof(a));
        }

        actions.Enqueue(a);
    }
}
