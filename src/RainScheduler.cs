/*
 * Waits a randomized interval, then runs one rain cycle, and repeats. A cycle ramps the weather
 * controller's rain from 0 to 1, holds it for a randomized duration, then ramps it back to 0. The
 * timings come from ShaderInfo. If the Weather setting is off, the cycle does nothing and the next
 * wait begins. The loop is a coroutine registered with the thread dispatcher in Start.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, (short)1, false)]
public class RainScheduler : MonoBehaviour
{
	[Inject]
	private WeatherController weatherController;
	[Inject]
	[NotNull]
	private ShaderInfo shaderInfo;
	[Inject]
	[NotNull]
	private PlayerSettings settings;
	private float nextRainTime;
	private void Start()
	{
		WelmeraThreadDispatcher.Register(RainUpdater());
	}
	public void ForceRain()
	{
		// This ends only a wait already in progress, on its next step. During a cycle, the next
		// wait overwrites the value.
		this.nextRainTime = UnityEngine.Time.time;
	}
	private IEnumerator RainUpdater()
	{
		// Dependencies are injected first, and one frame passes before they are used.
		ExtInjection.Inject(this);
		yield return null;
		while (true)
		{
			this.nextRainTime = UnityEngine.Time.time + this.shaderInfo.RainTimeBetween.PlusMinus50Percent();
			while (UnityEngine.Time.time < this.nextRainTime)
			{
				yield return null;
			}
			IEnumerator cycle = this.RainCycle();
			// The nested cycle is stepped by hand, yielding one frame per step.
			while (cycle.MoveNext())
			{
				yield return null;
			}
		}
	}
	[NotNull]
	private IEnumerator RainCycle()
	{
		float rainIntensity = 0f;
		if ((bool)this.settings.Weather)
		{
			// The ramp also stops if there is no weather controller.
			while (rainIntensity < 1f && this.weatherController != null)
			{
				// Example: with RainTransitionTime 10, rain rises by 0.1 per second.
				rainIntensity = Mathf.Clamp01(rainIntensity + (UnityEngine.Time.deltaTime / this.shaderInfo.RainTransitionTime));
				this.weatherController.rain = rainIntensity;
				yield return null;
			}
			float time = UnityEngine.Time.time + this.shaderInfo.RainDuration.PlusMinus50Percent();
			while (UnityEngine.Time.time < time)
			{
				yield return null;
			}
			while (rainIntensity > 0f && this.weatherController != null)
			{
				rainIntensity = Mathf.Clamp01(rainIntensity - (UnityEngine.Time.deltaTime / this.shaderInfo.RainTransitionTime));
				this.weatherController.rain = rainIntensity;
				yield return null;
			}
		}
		yield break;
	}
}
