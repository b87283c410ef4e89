/*
 * Throttles playback with a sliding window of timestamps. Each Register adds the current unscaled
 * time, and Update drops at most one entry per frame, once that entry is more than a second old.
 * Ambience may play while fewer than 4 entries remain and other sounds while fewer than 10, both
 * counted on the same list.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true, null, null, 63, false)]
public class AudioCounter : MonoBehaviour
{
    private const int limitAmbience = 4;
    private const int limitSound = 10;
    [NotNull] private readonly List<float> played = new List<float>();

    public bool CanPlayAmbience()
    {
        return played.Count < limitAmbience;
    }

    public bool CanPlaySound()
    {
        return played.Count < limitSound;
    }

    public void Register()
    {
        played.Add(Time.unscaledTime);
    }

    private void Update()
    {
        if (played.Any() && (played.First() < Time.unscaledTime - 1f)) played.RemoveAt(0);
    }
}
