/*
 * Drives a workshop's production visuals: its AnimationCC, child lights and particle systems, and
 * a glow object created on demand. Init must supply the workshop first. StartProductionEffects
 * gathers and enables these parts and hooks Cycle onto clockSignal. While active, each Update call
 * fires clockSignal once an interval has elapsed. In animation mode 1 those ticks step frames, and
 * in mode 0 SetProductionProgress drives the animation instead.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class WorkshopEffects {
    [CanBeNull]
    public ClockSignal clockSignal = new ClockSignal();

    [Inject] [NotNull] private PlayerSettings settings;

    [NotNull] private AbstractWorkshopCC ws;

    [CanBeNull] public Light[] lighteffects;

    [CanBeNull] public ParticleSystem[] particleeffects;

    [CanBeNull] public AnimationCC animationeffect;

    [CanBeNull] public GameObject flickergo;

    public bool active;

    /// <summary>
    /// Seconds between clock ticks; a start sets it to 0.25 / AnimationSpeed, so speed 2 gives a
    /// tick every 0.125 seconds.
    /// </summary>
    private float interval = 1f;

    private float nextTime;

    [NotNull]
    public WorkshopEffects Init([NotNull] AbstractWorkshopCC abstractWorkshopCC)
    {
        if (abstractWorkshopCC == null) throw new System.ArgumentNullException(nameof(abstractWorkshopCC));
        ws = abstractWorkshopCC;
        return this;
    }

    public void SetProductionProgress(float v)
    {
        // Mode 0 animations follow production progress, while mode 1 animations are stepped by
        // Cycle.
        if (animationeffect != null && ws.type.AnimationMode == 0) animationeffect.SetProgress(v);
    }
	
    /// <summary>
    /// Tick counter passed to clockSignal; Cycle ignores the value.
    /// </summary>
    private int i;
    
    private void Cycle(long a)
    {
        if (animationeffect != null && ws.type.AnimationMode == 1) animationeffect.SetToNextFrame();
    }

    public void Update()
    {
        // nextTime advances one interval per call, so at most one tick fires per frame, and ticks
        // missed during a long frame are caught up over the following frames.
        if (!active || !(Time.time > nextTime) || clockSignal == null) return;
        nextTime += interval;
        clockSignal.Invoke(i++);
    }

    public void StartProductionEffects()
    {
        if (ws == null || ws.gameObject == null) {
            return;
        }

        active = true;
        animationeffect = ws.GetComponent<AnimationCC>();

        if (animationeffect != null) {
            interval = 0.25f / animationeffect.type.AnimationSpeed;
            // Resetting to now makes the first tick fire on the next Update after Time.time passes
            // it.
            nextTime = Time.time;
            // Cycle is removed first, so a restart does not add it on top of an earlier
            // registration.
            clockSignal?.RemoveListener(Cycle);
            clockSignal?.AddListener(Cycle);
        }

        // The glow object is created once and only reactivated on later starts.
        if (flickergo == null) {
            CreateFlickerEffect();
        }

        if (flickergo != null) {
            flickergo.SetActive(true);
        }

        // Lights and particles are queried again on each start, and the glow object's light is
        // among them because it is created under the workshop first.
        lighteffects = ws.GetComponentsInChildren<Light>();
        particleeffects = ws.GetComponentsInChildren<ParticleSystem>();
        StartLightAndParticles();
    }

    private void StartLightAndParticles()
    {
        if (lighteffects != null)
        {
            foreach (Light lighteffect in lighteffects.NotNull())
            {
                lighteffect.SetEnabled(true);
            }
        }

        if (particleeffects != null)
        {
            foreach (ParticleSystem particleSystem in particleeffects.NotNull())
            {
                particleSystem.Play();
            }
        }
    }

    private void CreateFlickerEffect()
    {
        // With the player's Lights setting off, no glow is created and flickergo stays null.
        if (!settings.Lights) return;
        if (ws == null) throw new System.NullReferenceException(nameof(ws));
        if (ws.transform == null) throw new System.NullReferenceException("ws.transform");
        flickergo = Object.Instantiate(Resources.Load<GameObject>("effects/GlowEffect/GlowEffect"), ws.transform, false);
        Light lightSource = flickergo.GetComponent<Light>();
        if (lightSource != null) {
            lightSource.color = new Color(1f, 1f, 0.8f);
            lightSource.range = 4f;
            lightSource.intensity = 2.5f;
        }

        Flicker flicker = flickergo.GetComponent<Flicker>();
        if (flicker != null) {
            flicker.amplitude = 2f;
            flicker.adaptrate = 0.035f;
        }
    }

    public void StopProductionEffects() {
        if (ws == null || ws.gameObject == null) {
            return;
        }

        active = false;
        // Children are queried again, so parts added since the start are stopped too. StopEmitting
        // lets live particles finish instead of clearing them.
        lighteffects = ws.GetComponentsInChildren<Light>();
        particleeffects = ws.GetComponentsInChildren<ParticleSystem>();
        if (lighteffects != null)
        {
            foreach (Light light in lighteffects)
            {
                if (light != null) light.SetEnabled(false);
            }
        }

        if (particleeffects != null)
        {
            foreach (ParticleSystem particleSystem in particleeffects)
            {
                if (particleSystem != null) particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        // Progress is reset to 0 whatever the animation mode, and with active already false,
        // Update fires no more ticks.
        if (animationeffect != null) animationeffect.SetProgress(0);

        clockSignal?.RemoveListener(Cycle);
        if (flickergo != null) {
            flickergo.SetActive(false);
        }
    }
}
