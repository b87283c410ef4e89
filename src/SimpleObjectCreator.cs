/*
 * Spawns a visual instance of an ObjectType. It instantiates a randomly chosen prefab, attaches an
 * animation controller, places and rotates the instance at the given coordinates under a per-type
 * parent, and applies the type's scale. A combiner component is added to the parent only while
 * that parent has no ObjectMeshCombiner yet. A VisibilityUpdater is attached when the type
 * configures one.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class SimpleObjectCreator {
    [Inject] [NotNull] private VoxelInitializer         voxelInitializer;
    [Inject] [NotNull] private GameObjectManager        gameObjectManager;
    [Inject] [NotNull] private InjectionFastPath        injectionFastPath;
    [Inject] [NotNull] private ObjectComponentFactory   objectComponentFactory;

    [NotNull]
    public GameObject Create([NotNull] ObjectType type, float x = 0, float z = 0, float height = 0, float rot = 0) {
        if (type == null) throw new System.ArgumentNullException(nameof(type));

        // Prefabs is nested, so two successive Random picks choose a group and then a prefab
        // within it.
        var go = voxelInitializer.Instantiate(type.modelInfo.Prefabs.Random().Random());
        if (go == null) throw new System.NullReferenceException(nameof(go));
        objectComponentFactory.AddAnimationController(go, type.modelInfo, type);

        var p = gameObjectManager.GetParentFor(type);
        if (p == null) throw new System.NullReferenceException(nameof(p));

        go.transform.NN("?").SetPositionAndRotation(new Vector3(x, height, z), 
                                                    Quaternion.AngleAxis(rot, Vector3.up));
        go.SetParent(p, true);
        // Scale is set after parenting, so the model info values act as scale local to the parent.
        go.transform.NN("?").localScale = new Vector3(type.modelInfo.ScaleX, type.modelInfo.ScaleY, type.modelInfo.ScaleZ);

        // Types with CombineMeshes get an injected ObjectMeshCombiner. Otherwise, immobile types
        // get a StaticObjectCombiner.
        if (!p.HasComponent<ObjectMeshCombiner>()) {
            if (type.modelInfo.CombineMeshes) {
                var r = p.AddComponentNotNull<ObjectMeshCombiner>();
                r.InjectFrom(injectionFastPath);
            }
            else if (type.IsImmobile) {
                p.AddSingleComponent<StaticObjectCombiner>();
            }
        }

        CheckVisibility(type, go);
        return go;
    }

    /// <summary>
    /// Does nothing when the type has no visibility updater info. Injection happens before Init so
    /// the updater has its dependencies when it initializes.
    /// </summary>
    private void CheckVisibility([NotNull] ObjectType type, [NotNull]  GameObject go) {
        var u = type.visibilityUpdaterInfo;
        if (u != null) {
            var updater = go.AddComponentNotNull<VisibilityUpdater>();
            updater.InjectFrom(injectionFastPath);
            updater.Init(u, type);
        }
    }
}
