/*
 * Plays randomly chosen clips from an AudioInfo at randomized intervals by firing sound or
 * ambience signals on the SignalBus. Start hands the AudioLoop coroutine to the dispatcher; each
 * pass waits, stops once the component is destroyed, skips when the weather rule fails, then picks
 * a clip from the day or night list.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class AudioEveryCC : WorldObjectController<AudioInfo>
{
    [NotNull, Inject] private SignalBus signalBus;
    [InjectOptional] private DayNight dayNight;
    [InjectOptional, CanBeNull] private WeatherController weatherController;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        signalBus = injectionFastPath.signalBus;
        dayNight = injectionFastPath.dayNight;
        weatherController = injectionFastPath.weatherController;
    }

    private void Start()
    {
        WelmeraThreadDispatcher.Register(AudioLoop());
    }

    bool CorrectWeather()
    {
        // Example: rain 0.3 with ActiveWhenRaining false blocks playback, while rain below 0.25 or
        // no weather controller always allows it.
        return weatherController == null || weatherController.rain < 0.25f || type.ActiveWhenRaining;
    }

    IEnumerator AudioLoop()
    {
        yield return null;
        if (type == null)
        {
            throw new System.NullReferenceException("type is null for " + name);
        }

        while (true)
        {
            float waituntil = Time.time + type.Interval.PlusMinus50Percent();
            while (Time.time < waituntil)
            {
                yield return null;
            }

            if (this == null)
            {
                yield break;
            }

            if (!CorrectWeather())
            {
                continue;
            }

            // Without an injected DayNight the nighttime list is used.
            string clips = dayNight != null && dayNight.IsDayTime ? type.ClipsDaytime : type.ClipsNighttime;

            // A null clip list, or no clip returned, skips this pass without firing.
            string sound = clips?.Split(',').RandomOrDefault();
            if (sound == null)
            {
                continue;
            }

            if (type.Ambience)
            {
                signalBus.Fire(new Signal.AmbienceEvent(sound, gameObject, type.Volume));
            }
            else
            {
                signalBus.Fire(new Signal.SoundEvent(sound, gameObject, type.Volume));
            }
        }
    }
}
