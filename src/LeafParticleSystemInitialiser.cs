/*
 * When injected, spawns leaf particle emitters in strips along the map's z axis, tinting each with
 * the terrain colour found at its row.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, (byte) 1, false)]
public class LeafParticleSystemInitialiser
{
	[Inject]
	private void Start([NotNull] DiContainer DiContainer, [NotNull] MapSizeInfo _mapSize, [NotNull] MapInfo mapInfo)
	{
		int spacing = 4;
		// One emitter per 4-unit strip, centred in it; e.g. a map size of 18 gives emitters at z =
		// 2, 6, 10 and 14.
		for (int i = spacing / 2; i < (int)_mapSize - spacing / 2; i += spacing)
		{
			ParticleSystem particleSystem = DiContainer.InstantiatePrefabResourceForComponent<ParticleSystem>("effects/LeafEnvironmentParticleSystem/leafEnvironmentParticleSystem");
			if (particleSystem == null)
			{
				throw new NullReferenceException("particleSystem");
			}
			float height = 2f;
			float rateFactor = 0.025f;
			particleSystem.transform.position = new Vector3(0f, height / 2f, i);
			ParticleSystem.ShapeModule shape = particleSystem.shape;
			shape.scale = new Vector3(1f, height, spacing);
			ParticleSystem.MainModule main = particleSystem.main;
			// Lifetime is three times the map size, and emission is 4 * 0.025 = 0.1 particles per
			// second per strip.
			main.startLifetime = new ParticleSystem.MinMaxCurve((int)_mapSize * 3);
			ParticleSystem.EmissionModule emission = particleSystem.emission;
			emission.rateOverTime = new ParticleSystem.MinMaxCurve((float)spacing * rateFactor);
			ParticleSystemRenderer particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
			if (particleRenderer == null)
			{
				throw new NullReferenceException("particleRenderer");
			}
			// The colour is sampled at (10, i) from the second item of the terrain lookup.
			particleRenderer.material.color = mapInfo.GetTerrainInfo(10, i).Item2.NN("shaderInfo").EnvironmentParticleColor;
		}
	}
}
