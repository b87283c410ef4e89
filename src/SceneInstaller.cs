/*
 * Installs a play scene. It applies the shared bindings with scene mask 1, then binds the camera,
 * canvas, map generator and map data, and finally registers the container with ExtInjection.
 * MapInfo is built once, on first resolve, through MapInfoDispatcher. ShaderInfo, MapSizeInfo and
 * TerrainInfo are each read from that single MapInfo.
 */
using System;
using System.Linq;
using Zenject;

public class SceneInstaller : MonoInstaller<SceneInstaller>
{
    public override void InstallBindings()
    {
        GeneralDependencies.GeneralBindings(Container, 1);
        BindSceneCCs();
        ExtInjection.SetActiveContainer(Container);
    }
    private void BindSceneCCs()
    {
        // The Camera is taken from the GameObject that carries the resolved CameraController.
        Container.Bind<UnityEngine.Camera>().FromResolveGetter<CameraController>(cc =>
        {
            if (cc == null) throw new NullReferenceException(nameof(cc));
            if (cc.gameObject == null) throw new NullReferenceException(nameof(cc.gameObject));
            return cc.gameObject.GetComponent<UnityEngine.Camera>();
        });
        // Exactly one Canvas named Canvas must exist when it is first resolved, since Single
        // throws on none or several.
        Container.Bind<UnityEngine.Canvas>()
            .FromMethod(_ => UnityEngine.Object.FindObjectsOfType<UnityEngine.Canvas>().NN("?")
                .Single(e => e != null && e.name == "Canvas"))
            .AsSingle();

        {
            Container.Bind<ShaderInfo>().FromResolveGetter<MapInfo>(mi =>
            {
                if (mi == null) throw new NullReferenceException(nameof(mi));
                return mi.CI<ShaderInfo>();
            }).AsSingle();
        }

        {
            var fromBinderGeneric = Container.Bind<AbstractMapGenerator>().To<MapGenerator>();
            if (fromBinderGeneric == null) throw new NullReferenceException(nameof(fromBinderGeneric));
            // The MapGenerator comes from a new instance of a Resources prefab and is shared as
            // the single AbstractMapGenerator.
            fromBinderGeneric.FromComponentInNewPrefabResource("mapgenerator/MapGeneratorFlatIsland").AsSingle();
        }
        {
            Container.Bind<MapInfo>().FromMethod(_ => Container.Instantiate<MapInfoDispatcher>().CreateGlobalOrSkirmishOrTestMap()).AsSingle();
        }
        {
            Container.Bind<MapSizeInfo>().FromResolveGetter<MapInfo>(mi =>
            {
                if (mi == null) throw new NullReferenceException(nameof(mi));
                var result = mi.CI<MapSizeInfo>();
                // A missing MapSizeInfo fails at once, with the map's element names joined by
                // commas so the map can be identified.
                if (result == null) throw new Exception("No Map Size Info for map: " + mi.elements.Select(e => e.name).Cat(","));
                return result;
            }).AsSingle();
        }
        {
            Container.Bind<TerrainInfo>().FromResolveGetter<MapInfo>(mi =>
            {
                if (mi == null) throw new NullReferenceException(nameof(mi));
                return mi.CINN<TerrainInfo>();
            }).AsSingle();
        }
    }
}
