/*
 * Sets up the main menu container with general bindings using argument 2, an empty map, an 8-size
 * map, the scene Canvas and a particle spawner, then marks the container active for ExtInjection.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true, null, null, 63, false)]
public class MainMenuSceneInstaller : MonoInstaller<MainMenuSceneInstaller>
{
	public override void InstallBindings()
	{
		GeneralDependencies.GeneralBindings(base.Container, 2);
		BindMap();
		// NonLazy creates the spawner and its "Particle Systems" object at startup rather than on
		// first request.
		base.Container.Bind<ParticleSpawner>().FromNewComponentOnNewGameObject().WithGameObjectName("Particle Systems")
			.AsSingle()
			.NonLazy();
		ExtInjection.SetActiveContainer(base.Container);
	}

	private void BindMap()
	{
		base.Container.Bind<MapInfo>().FromMethod(delegate
		{
			MapInfoDispatcher mapInfoDispatcher = base.Container.Instantiate<MapInfoDispatcher>();
			return mapInfoDispatcher.CreateEmptyMap();
		}).AsSingle();
		base.Container.Bind<MapSizeInfo>().FromMethod((InjectContext _) => new MapSizeInfo
		{
			Size = 8
		}).AsSingle();
		base.Container.Bind<Canvas>().FromComponentInHierarchy().AsSingle();
	}
}
