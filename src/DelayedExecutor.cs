/*
 * Runs a callback once after a delay in Time.time seconds, then removes this component; Init must
 * run first.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Allows to excute something with a delay
/// </summary>
public class DelayedExecutor : MonoBehaviour
{
    [NotNull]
    Action action;

    float executionTime;

    public void Init(float delay, [NotNull] Action _action)
    {
        action = _action ?? throw new ArgumentNullException(nameof(_action));
        executionTime = Time.time + delay;
    }

    private void Update()
    {
        // Strict comparison: a zero delay never fires in the same frame as Init.
        if (Time.time > executionTime)
        {
            action();
            Destroy(this);
        }
    }
}
