/*
 * Fixes the Zenject rules the game's bindings depend on. A DiContainer chooses between list and
 * element bindings, fills base-class, optional, lazy and method injections, and builds through a
 * private constructor. ZenjectSceneLoader runs extra bindings before a scene's installers, injects
 * the scene's components, and initializes and later disposes singles. SignalBus matches handlers
 * by exact signal type. Each test builds its own container, bus or registered scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>The container rules the game's binding layer rests on.</summary>
    [Collection("Engine")]
    public class ZenjectTests
    {
        public ZenjectTests() => EngineLoop.Reset();

        public interface IFoo { }
        public class Item { }
        /// <summary>
        /// Counts Initialize and Dispose calls so the scene test can see when the scene's container
        /// ran them.
        /// </summary>
        public class Svc : IFoo, IInitializable, IDisposable { public int inits, disposed; public void Initialize() => inits++; public void Dispose() => disposed++; }
        public class Base { [Inject] private readonly Svc baseSvc; public Svc BaseSvc => baseSvc; }
        public class User : Base
        {
            public readonly Svc ctorSvc; public List<Item> items; public Item[] all; public string missing = "x", other = "y"; public DiContainer m;
            [Inject] private List<Item> list;
            [Inject] public LazyInject<IFoo> lazy;
            [InjectOptional] private string opt1;
            [Inject(Optional = true)] private string opt2;
            /// <summary>
            /// The only constructor is private, and Instantiate must still call it and pass the
            /// single Svc.
            /// </summary>
            private User(Svc s) { ctorSvc = s; }
            /// <summary>
            /// Runs after field injection, so list, opt1 and opt2 are already filled when they are
            /// copied into public fields.
            /// </summary>
            [Inject] void Init(DiContainer c, Item[] a) { m = c; items = list; all = a; missing = opt1; other = opt2; }
        }

        [Fact]
        public void SharedSingleListFirstOptionalMethodAndPrivateCtor()
        {
            var c = new DiContainer();
            // One Svc instance answers for Svc itself and every interface it implements, IFoo
            // included.
            c.BindInterfacesAndSelfTo(typeof(Svc)).FromNew().AsSingle();
            var items = new List<Item>();
            c.BindInstance(items);
            // Two transient Item bindings, so an Item[] request gets one new instance for each
            // binding.
            c.Bind<Item>().AsTransient();
            c.Bind<Item>().AsTransient();
            // Returns the member's name, but only when injecting opt2 on a User; opt1 and plain
            // requests for a string match nothing.
            c.Bind<string>().FromMethod(ctx => ctx.MemberName).When(ctx => ctx.ObjectInstance is User && ctx.MemberName == "opt2");
            var u = c.Instantiate<User>();
            Assert.Same(c.Resolve<IFoo>(), c.Resolve<Svc>());
            Assert.Same(u.ctorSvc, u.BaseSvc);
            Assert.Same(u.ctorSvc, u.lazy.Value);
            Assert.Same(items, u.items);          // the direct List<T> binding wins
            Assert.Equal(2, u.all.Length);       // else every binding of the element
            Assert.Null(u.missing);
            Assert.Equal("opt2", u.other);       // When + InjectContext
            Assert.Same(c, u.m);
            // With the condition unmet, TryResolve gives null while Resolve throws.
            Assert.Null(c.TryResolve<string>());
            Assert.Throws<ZenjectException>(() => c.Resolve<string>());
        }

        public class TestInstaller : MonoInstaller<TestInstaller>
        {
            public static bool sawExtra;
            public override void InstallBindings()
            {
                // Records whether the loader's extra Item binding is already in place when this
                // installer runs.
                sawExtra = Container.HasBinding(typeof(Item));
                // the reflective path of CodeReflectionBinder (ComponentInHierarchy)
                var bind = Container.GetType().GetMethods().Single(m => m.Name == "BindInterfacesAndSelfTo" && m.IsGenericMethod).MakeGenericMethod(typeof(Probe)).Invoke(Container, null);
                var s = (ScopeConcreteIdArgConditionCopyNonLazyBinder)typeof(ConcreteIdBinderGeneric<>).MakeGenericType(typeof(Probe)).GetMethod("FromComponentInHierarchy").Invoke(bind, new object[] { true });
                s.AsSingle();
                // NonLazy has the container build Svc at start-up even if nothing asks for it.
                Container.BindInterfacesAndSelfTo<Svc>().AsSingle().NonLazy();
            }
        }
        public class Probe : MonoBehaviour { [Inject] public Item item; [Inject] public Svc svc; }

        [Fact]
        public void SceneLoadRunsExtraBindingsFirstThenInjectsAndInitializes()
        {
            SceneManager.RegisterScene("Z", () =>
            {
                new GameObject("probe").AddComponent<Probe>();
                var sc = new GameObject("SceneContext");
                sc.AddComponent<TestInstaller>();
                sc.AddComponent<SceneContext>();
            });
            // The lambda adds its binding to the scene container before TestInstaller runs, and
            // one Step lets the load complete.
            new ZenjectSceneLoader().LoadSceneAsync("Z", LoadSceneMode.Single, c => c.Bind<Item>().AsSingle());
            EngineLoop.Step();
            var probe = UnityEngine.Object.FindObjectOfType<Probe>();
            var ctx = UnityEngine.Object.FindObjectOfType<SceneContext>();
            Assert.True(TestInstaller.sawExtra);
            Assert.NotNull(probe.item);
            Assert.Equal(1, probe.svc.inits);
            // The container resolves Probe to the component already in the scene, not to a new
            // one.
            Assert.Same(probe, ctx.Container.Resolve<Probe>());
            SceneManager.RegisterScene("Empty", () => { });
            // Loading another scene in Single mode tears down Z's context, which disposes its Svc.
            SceneManager.LoadScene("Empty");
            Assert.Equal(1, probe.svc.disposed); // the old scene went
        }

        public class Sig { }
        public class SubSig : Sig { }

        [Fact]
        public void SignalsSubscribeOnceFireByTypeAndUnsubscribe()
        {
            var bus = new SignalBus();
            int n = 0, m = 0;
            Action h = () => n++;
            // The same handler subscribed twice is called only once, so one Fire raises n by one.
            bus.Subscribe<Sig>(h, null);
            bus.Subscribe<Sig>(h);
            bus.Subscribe(typeof(SubSig), _ => m++);
            bus.Fire<Sig>();
            bus.Fire((object)new SubSig(), null); // runtime type: only SubSig handlers
            Assert.Equal((1, 1), (n, m));
            // Once the handler is unsubscribed, the next Sig fire leaves n at 1.
            bus.TryUnsubscribe<Sig>(h, null);
            bus.Fire(new Sig());
            Assert.Equal(1, n);
        }
    }
}
