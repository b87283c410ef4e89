/*
 * Runs a day/night cycle. Update advances time, positions and orients this object as the sun, and
 * derives the daylight level "day" from the brightness curve. The sun light's colour, shadow and
 * intensity follow "day", damped by rain from the optional weather controller. The sun-and-clouds
 * update runs every frame and is also registered with the quarter-second manager. A
 * once-per-second callback rewrites the clock text only when the hour changes.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true, null, null, (short)63, false)]
public class DayNight : MonoBehaviour
{
    [Inject]
    private void Init([NotNull] EverySecondManager everySecondManager, [NotNull] EveryQuarterSecondManager everyQuarterSecondManager)
    {
        everySecondManager.Register(UpdateTimeDisplay, gameObject, "UpdateTimeDisplay");
        everyQuarterSecondManager.Register(UpdateSunAndClouds, gameObject, "UpdateSunAndClouds");
    }

    public float sunposx = 1f;

    public float sunposz = 1f;

    public bool adjustday = true;

    public float cyclelength = 120f;

    public float intensityWeatherMultiplier = 1f;

    private const float daylightExtensionFactor = 0.2f;

    public float cloudSpeed = 0.2f;

    public float nightAmbience = 0.25f;

    public float dayAmbience = 1.5f;

    public AnimationCurve brightnesscurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    public bool IsDayTime = false;

    public float time = 0f;

    public float day = 0f;

    public UnityEngine.Gradient SunColor;

    public UnityEngine.Light sun;

    public TextMeshProUGUI timeDisplay;

    [InjectOptional]
    [CanBeNull]
    private WeatherController weatherController;

    /// <summary>
    /// Maps a cycle fraction to 0.8 of a turn plus 0.2π. For example, time 0.5 gives 0.5·2π·0.8 +
    /// 0.2π = π, which is midday.
    /// </summary>
    private float rotation => time % 1f * 2f * UnityEngine.Mathf.PI * 0.8f + 0.62831855f;

    private void Update()
    {
        UpdateSunPosition();
        // time is never wrapped: its whole part counts days and its fraction is the time of day.
        // With cyclelength 120, a day lasts 120 seconds.
        time += UnityEngine.Time.deltaTime / cyclelength;
        // Daytime is the middle half of the cycle, fractions 0.25 up to but not including 0.75.
        IsDayTime = (time % 1f >= 0.25f && time % 1f < 0.75f);
        if (adjustday && brightnesscurve != null)
        {
            // At midday rotation is π, so cos(0) = 1 and the curve is read at 1. At time 0 the
            // curve input is about 0.095.
            day = Mathf.Clamp01(brightnesscurve.Evaluate(0.5f * Mathf.Cos(rotation - UnityEngine.Mathf.PI) + 0.5f));
        }
        UpdateSunAndClouds();
    }

    private void UpdateSunPosition()
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }
        if (base.transform == null)
        {
            throw new NullReferenceException("transform");
        }
        // At rotation π the sun sits at height -cos π = 1, with x and z at 0, so it is straight
        // overhead.
        base.transform.position = new UnityEngine.Vector3(sunposx * UnityEngine.Mathf.Sin(rotation), 0f - UnityEngine.Mathf.Cos(rotation), sunposz * UnityEngine.Mathf.Sin(rotation));
        base.transform.LookAt(UnityEngine.Vector3.zero, new UnityEngine.Vector3(sunposx, 0f, sunposz));
    }

    private void UpdateTimeDisplay()
    {
        // Example: time 1.3 gives 31.2 % 24 = 7.2, so hour 7, and floor(1.3)+1 = 2, so the text
        // reads "2d 7h".
        int num = Mathf.FloorToInt(time * 24f % 24f);
        int num2 = Mathf.FloorToInt(time) + 1;
        // lasthour starts at 0, so no text is written during hour 0 of the first day.
        if (num != lasthour && timeDisplay != null)
        {
            timeDisplay.text = num2 + "d " + num + "h";
            lasthour = num;
        }
    }

    private void UpdateSunAndClouds()
    {
        float num = 0f;
        if (weatherController != null)
        {
            num = weatherController.rain;
        }
        if ((bool)sun && SunColor != null)
        {
            sun.color = SunColor.Evaluate(day);
            // Full rain leaves 30% of the daylight value, and no rain leaves all of it.
            float num2 = day * (0.3f + 0.7f * (1f - Mathf.Clamp01(num)));
            // Lerp clamps num2 to 0..1, so shadows appear only above num2 0.8 and reach 0.75 at
            // num2 1.
            sun.shadowStrength = Mathf.Clamp01(Mathf.Lerp(-3f, 0.75f, num2));
            // Intensity also starts above num2 0.8 and is clamped to 1 at about num2 0.967. The
            // multiplier is applied after the clamp.
            sun.intensity = intensityWeatherMultiplier * Mathf.Clamp01(Mathf.Lerp(-4.8f, 1.2f, num2));
            // Ambient light follows the raw day value, without the rain damping.
            UnityEngine.RenderSettings.ambientIntensity = UnityEngine.Mathf.Lerp(nightAmbience, dayAmbience, day);
        }
    }

    private int lasthour;
}
