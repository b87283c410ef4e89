/*
 * Rain particles that follow a point 5 units above the screen centre. SetIntensity scales the
 * emission by the square of the intensity and makes the particles fall faster. Init caches the
 * particle system, so it must run before SetIntensity.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, false, "effects/Rain/RainParticleEffect", null, (short)3, false)]
public class RainParticleEffect : MonoBehaviour
{
	[NotNull]
	private ParticleSystem rainParticleSystem;
	private float rectSize = 65f;
	private float emissionFactor;
	[Inject]
	private void Init()
	{
		// 1.5·65·65 gives 6337.5 particles per second at full intensity.
		this.emissionFactor = 1.5f * this.rectSize * this.rectSize;
		ParticleSystem component = base.GetComponent<ParticleSystem>();
		if (component == null)
		{
			throw new ArgumentNullException("component");
		}
		this.rainParticleSystem = component;
		ParticleSystem.ShapeModule shape = this.rainParticleSystem.shape;
		// The emitter is a flat 65×65 rectangle.
		shape.scale = new UnityEngine.Vector3(this.rectSize, this.rectSize, 0.1f);
	}
	private void Update()
	{
		if (this == null)
		{
			throw new NullReferenceException("this");
		}
		if (base.transform == null)
		{
			throw new NullReferenceException("transform");
		}
		base.transform.position = MouseController.screencenterposition + UnityEngine.Vector3.up * 5f;
	}
	public void SetIntensity(float intensity)
	{
		ParticleSystem.EmissionModule emission = this.rainParticleSystem.emission;
		// Example: intensity 0.5 gives 0.25·6337.5, about 1584 particles per second.
		emission.rateOverTime = intensity * intensity * this.emissionFactor;
		ParticleSystem.MainModule main = this.rainParticleSystem.main;
		// Start speed goes from -5 at intensity 0 to -12 at intensity 1, with intensity clamped by
		// Lerp.
		main.startSpeed = UnityEngine.Mathf.Lerp(-5f, -12f, intensity);
	}
}
