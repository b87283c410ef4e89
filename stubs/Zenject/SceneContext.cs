// Stand-in for Zenject's MonoInstaller, SceneContext and ZenjectSceneLoader (Zenject is not shipped here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject] protected DiContainer Container;
        public abstract void InstallBindings();
    }
    public abstract class MonoInstaller<TDerived> : MonoInstaller { }

    /// <summary>
    /// Builds the scene's container when it awakes (or when Run is called): the extra bindings left by ZenjectSceneLoader,
    /// then the installers (its own MonoInstallers unless Installers is set; to set it, add this to an inactive GameObject),
    /// then creates the IInitializable/IDisposable and NonLazy bindings, injects the scene's MonoBehaviours (inactive ones too)
    /// and calls IInitializable.Initialize. IDisposable.Dispose runs when it is destroyed with its scene.
    /// </summary>
    public class SceneContext : MonoBehaviour
    {
        public static Action<DiContainer> ExtraBindingsInstallMethod;
        public List<MonoInstaller> Installers;
        public DiContainer Container { get; private set; }
        IList _disposables;

        void Awake() => Run();

        public void Run()
        {
            if (Container != null) return;
            Container = new DiContainer { Scene = gameObject.scene };
            Container.Bind<SceneContext>().FromInstance(this);
            Container.Bind<ZenjectSceneLoader>().AsSingle();
            var installers = Installers ?? GetComponents<MonoInstaller>().ToList();
            Container.Queue.AddRange(Container.Roots().SelectMany(g => g.GetComponentsInChildren<MonoBehaviour>(true))
                .Where(m => m != this && !installers.Contains(m)));
            var extra = ExtraBindingsInstallMethod;
            ExtraBindingsInstallMethod = null;
            extra?.Invoke(Container);
            foreach (var i in installers) { Container.Inject(i); i.InstallBindings(); }
            var (init, disp) = Container.ResolveRoots();
            _disposables = disp;
            foreach (IInitializable i in init) i.Initialize();
        }

        void OnDestroy()
        {
            if (_disposables == null) return;
            foreach (IDisposable d in _disposables)
                try { d.Dispose(); } catch (Exception e) { Debug.LogException(e); }
            _disposables = null;
        }
    }

    public class ZenjectSceneLoader
    {
        /// <summary>Loads the scene; extraBindings runs in its container before its installers.</summary>
        public AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode loadMode = LoadSceneMode.Single, Action<DiContainer> extraBindings = null)
        {
            SceneContext.ExtraBindingsInstallMethod = extraBindings;
            return SceneManager.LoadSceneAsync(sceneName, loadMode);
        }
    }
}
