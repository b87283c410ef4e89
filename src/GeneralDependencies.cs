/*
 * Installs the bindings shared by both scene installers in a fixed order: DynamicObjectRepo is
 * resolved right after the reflection pass and the pool setup, so it must already be bound by
 * then.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class GeneralDependencies : MonoBehaviour
{
    public static void GeneralBindings([NotNull] DiContainer Container, short scenemask)
    {
        if (Container == null) throw new ArgumentNullException(nameof(Container));

        Signal.SignalInitializer.Initialize(Container);
        CodeReflectionBinder.BindAssembly(typeof(GeneralDependencies).Assembly, Container, scenemask);

        Container.BindInstance(new ActiveSceneType{mask = scenemask});

        PoolBindings(Container);
        Container.Resolve<DynamicObjectRepo>().BindLists(Container);
        
        ObjectTypeDependencies.Bind(Container);
    }

    private static void PoolBindings([NotNull] DiContainer Container)
    {
        // The prefab is loaded once when bindings are installed, and each arrow the pool creates
        // is a fresh instance of it.
        var arrowPrefab = Resources.Load<GameObject>("ui/ArrowRenderer");
        Container.BindMemoryPool<GameObject, ArrowManager.ArrowPool>().NN("?")
            .FromMethod(_ => Instantiate(arrowPrefab));
    }
}
