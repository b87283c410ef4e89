/*
 * Installs the world map scene with scene mask 4: it reuses the shared bindings, adds its own
 * camera, canvas, map size and island generator, and then registers the container with
 * ExtInjection.
 */
using System;
using Zenject;

public class WorldMapSceneInstaller : MonoInstaller<SceneInstaller>
{
    public override void InstallBindings()
    {
        GeneralDependencies.GeneralBindings(Container, 4);
        BindSceneCCs();
        ExtInjection.SetActiveContainer(Container);
    }

    private void BindSceneCCs()
    {
        Container.Bind<UnityEngine.Camera>().FromResolveGetter<CameraController>(cc =>
        {
            if (cc == null) throw new NullReferenceException(nameof(cc));
            if (cc.gameObject == null) throw new NullReferenceException(nameof(cc.gameObject));
            return cc.gameObject.GetComponent<UnityEngine.Camera>();
        });
        // Here the canvas is any Canvas component found in the scene hierarchy, inactive objects
        // included, rather than one picked by name.
        Container.Bind<UnityEngine.Canvas>().FromComponentInHierarchy(true).AsSingle();      
        {
            // The world map size is fixed at 8 instead of being read from map data.
            Container.Bind<MapSizeInfo>().FromMethod(_ => new MapSizeInfo() {Size = 8}).AsSingle();
        }
        {
            Container.Bind<WorldMapIslandGenerator>().FromComponentInNewPrefabResource("mapgenerator/WorldMapIslandGenerator").AsSingle();
        }
    }
}
