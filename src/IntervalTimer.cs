/*
 * Fires four repeating signals on the SignalBus, at 0.25, 1, 2.01 and 5.01 second intervals
 * measured with Time.time. Start registers each interval with its action and a next-fire time of
 * zero. Update fires every timer whose time has passed and then moves it forward by one interval.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

using static System.ValueTuple;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class IntervalTimer : MonoBehaviour
{
    [Inject]
    [NotNull]
    private SignalBus signalBus;

    [NotNull]
    private List<(float, Action)> timers = new List<(float, Action)>();
    /// <summary>
    /// Keyed by the interval value itself, so no two timers may share an interval, or Add in Start
    /// throws.
    /// </summary>
    [NotNull]
    private Dictionary<float, float> nexttime = new Dictionary<float, float>();

    // Start is called before the first frame update
    private void Start()
    {
        timers.Add(Create(0.25f, () => signalBus.Fire<EveryQuarterSecond>()));
        timers.Add(Create(1f,    () => signalBus.Fire<EverySecond>()));
        timers.Add(Create(2.01f, () => signalBus.Fire<EverySecondSecond>()));
        timers.Add(Create(5.01f, () => signalBus.Fire<EveryFifthSecond>()));

        nexttime.Add(0.25f, 0);
        nexttime.Add(1f, 0);
        nexttime.Add(2.01f, 0);
        nexttime.Add(5.01f, 0);
    }

    // Update is called once per frame
    private void Update()
    {
        foreach (var (interval, action) in timers)
            if (Time.time > nexttime[interval])
            {
                action();
                // Adding the interval, rather than resetting to Time.time, keeps firing on a fixed
                // grid; after a long pause a timer fires once per frame until it catches up.
                nexttime[interval] += interval;
            }
    }
}
