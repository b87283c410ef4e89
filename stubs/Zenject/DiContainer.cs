// Stand-in for Zenject's DiContainer, InjectContext, attributes and LazyInject (Zenject is not shipped here); written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>
    /// Only Optional is kept. Zenject's attribute also carries Id and Source, so identified or
    /// source-restricted injections are not told apart here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute { public bool Optional { get; set; } }
    /// <summary>
    /// Derives from InjectAttribute here, so GetCustomAttribute&lt;InjectAttribute&gt; finds it
    /// too. In Zenject, InjectOptional and Inject are sibling attributes under a common base.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter)]
    public class InjectOptionalAttribute : InjectAttribute { public InjectOptionalAttribute() { Optional = true; } }

    public interface IInitializable { void Initialize(); }
    public class ZenjectException : Exception { public ZenjectException(string m, Exception inner = null) : base(m, inner) { } }

    /// <summary>What is being injected: the member's type and name, the object receiving it (null for constructor parameters) and the request it serves.</summary>
    public class InjectContext
    {
        public DiContainer Container;
        public Type MemberType, ObjectType;
        public string MemberName = "";
        public object ObjectInstance;
        public InjectContext ParentContext;
        public bool Optional;
        internal InjectContext With(Type t) { var c = (InjectContext)MemberwiseClone(); c.MemberType = t; return c; }
        internal string Where { get { var s = ""; for (var c = this; c != null; c = c.ParentContext) if (c.ObjectType != null) s += $" <- {c.ObjectType.Name}.{c.MemberName}"; return s == "" ? "" : " while injecting" + s.Substring(3); } }
    }

    public class BindingId { public Type Type { get; } internal BindingId(Type t) { Type = t; } }

    public class LazyInject<T>
    {
        readonly DiContainer _c; readonly InjectContext _ctx; bool _done; T _v;
        public LazyInject(DiContainer container, InjectContext context) { _c = container; _ctx = context; }
        public T Value { get { if (!_done) { _v = (T)_c.Resolve(_ctx); _done = true; } return _v; } }
    }

    /// <summary>One Bind statement: its contracts share one provider, and with AsSingle one instance.</summary>
    internal class Binding
    {
        public List<Type> Contracts; public Type Concrete;
        public Func<InjectContext, Action<object>, object> Make; // the second argument caches the new object before it is injected, so field cycles resolve
        public bool Single, NonLazy; public Func<InjectContext, bool> Condition; public object[] Args; public string GoName;
        object _inst; bool _has, _creating;

        public object Get(InjectContext ctx)
        {
            if (Single && _has) return _inst;
            if (_creating && Single) throw new ZenjectException($"Circular dependency creating {Concrete.Name}{ctx.Where}");
            _creating = true;
            try
            {
                var o = Make(ctx, x => { if (Single && x != null) { _inst = x; _has = true; } });
                if (Single && o != null) { _inst = o; _has = true; }
                return o;
            }
            finally { _creating = false; }
        }
    }

    public class DiContainer
    {
        readonly List<Binding> _bindings = new List<Binding>();
        readonly Dictionary<Type, List<Binding>> _byContract = new Dictionary<Type, List<Binding>>();
        internal readonly List<object> Queue = new List<object>(); // scene objects still to inject
        internal Scene? Scene;
        static readonly Dictionary<Type, (FieldInfo f, bool opt)[]> s_Fields = new Dictionary<Type, (FieldInfo, bool)[]>();
        static readonly Dictionary<Type, MethodInfo[]> s_Methods = new Dictionary<Type, MethodInfo[]>();

        public DiContainer() { Bind<DiContainer>().FromInstance(this); }

        // ---- binding ----
        internal Binding Add(IEnumerable<Type> contracts, Type concrete)
        {
            var b = new Binding { Contracts = contracts.Distinct().ToList(), Concrete = concrete };
            b.Make = (ctx, early) => Create(b.Concrete, b.Args, ctx, early, b.GoName);
            _bindings.Add(b);
            foreach (var t in b.Contracts)
            {
                if (!_byContract.TryGetValue(t, out var l)) _byContract[t] = l = new List<Binding>();
                l.Add(b);
            }
            return b;
        }
        public ConcreteIdBinderGeneric<T> Bind<T>() => new ConcreteIdBinderGeneric<T>(this, Add(new[] { typeof(T) }, typeof(T)));
        public FromBinder Bind(Type type) => new FromBinder(this, Add(new[] { type }, type));
        /// <summary>Binds the type and every interface it implements (no base classes) to one provider.</summary>
        public FromBinder BindInterfacesAndSelfTo(Type type) => new FromBinder(this, Add(type.GetInterfaces().Append(type), type));
        public FromBinderGeneric<T> BindInterfacesAndSelfTo<T>() => new FromBinderGeneric<T>(this, Add(typeof(T).GetInterfaces().Append(typeof(T)), typeof(T)));
        public ScopeConcreteIdArgConditionCopyNonLazyBinder BindInstance<T>(T instance) => Bind<T>().FromInstance(instance);
        public MemoryPoolBinder<TItem> BindMemoryPool<TItem, TPool>() where TPool : MemoryPool<TItem>
        {
            var b = Add(new[] { typeof(TPool) }, typeof(TPool));
            var binder = new MemoryPoolBinder<TItem>(this, b);
            b.Single = true;
            b.Make = (ctx, early) => { var p = (TPool)Create(typeof(TPool), null, ctx, early, null); p.Factory = () => binder.Method(this); return p; };
            return binder;
        }

        // ---- resolving ----
        public bool HasBinding(Type type) => _byContract.ContainsKey(type);
        public IEnumerable<BindingId> AllContracts => _byContract.Keys.Select(t => new BindingId(t)).ToList();
        InjectContext Ctx(Type t, bool optional = false) => new InjectContext { Container = this, MemberType = t, Optional = optional };
        public T Resolve<T>() => (T)Resolve(Ctx(typeof(T)));
        public object Resolve(Type type) => Resolve(Ctx(type));
        public T TryResolve<T>() where T : class => (T)Resolve(Ctx(typeof(T), true));
        public IList ResolveAll(Type type) => ResolveAll(Ctx(type, true));

        List<Binding> Matches(InjectContext ctx) =>
            _byContract.TryGetValue(ctx.MemberType, out var l) ? l.Where(b => b.Condition == null || b.Condition(ctx)).ToList() : new List<Binding>();

        /// <summary>A unique direct binding wins; else collections resolve every binding of their element type; else optional gives null.</summary>
        public object Resolve(InjectContext ctx)
        {
            var t = ctx.MemberType;
            var m = Matches(ctx);
            if (m.Count == 1) return m[0].Get(ctx);
            if (m.Count > 1) throw new ZenjectException($"Found multiple bindings for {t}{ctx.Where}");
            var g = t.IsGenericType ? t.GetGenericTypeDefinition() : null;
            if (t.IsArray || g == typeof(List<>) || g == typeof(IList<>) || g == typeof(IReadOnlyList<>) || g == typeof(IEnumerable<>))
            {
                var list = ResolveAll(ctx.With(t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]));
                if (!t.IsArray) return list;
                var a = Array.CreateInstance(t.GetElementType(), list.Count); list.CopyTo(a, 0); return a;
            }
            if (g == typeof(LazyInject<>)) return Activator.CreateInstance(t, this, ctx.With(t.GetGenericArguments()[0]));
            return Missing(ctx, $"Unable to resolve {t}{ctx.Where}");
        }
        static object Missing(InjectContext ctx, string msg)
        {
            if (ctx.Optional) return null;
            throw new ZenjectException(msg);
        }
        IList ResolveAll(InjectContext ctx)
        {
            var sub = ctx.With(ctx.MemberType); sub.Optional = true;
            var r = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(ctx.MemberType));
            foreach (var b in Matches(sub)) { var o = b.Get(sub); if (o != null) r.Add(o); }
            return r;
        }

        // ---- creating and injecting ----
        public T Instantiate<T>() => (T)Instantiate(typeof(T), null);
        public T Instantiate<T>(IEnumerable<object> extraArgs) => (T)Instantiate(typeof(T), extraArgs);
        public object Instantiate(Type type) => Instantiate(type, null);
        /// <summary>
        /// A Component type is accepted here and built on a new GameObject (see Create). Zenject's
        /// Instantiate refuses Component types and points to InstantiateComponent or the prefab
        /// methods.
        /// </summary>
        public object Instantiate(Type type, IEnumerable<object> extraArgs) => Create(type, extraArgs, null, null, null);
        public void Inject(object injectable) => InjectMembers(injectable, null, null);
        public T InstantiateComponent<T>(GameObject gameObject) where T : Component => (T)InstantiateComponent(typeof(T), gameObject);
        /// <summary>As Zenject: the component is added (so Awake runs on an active object), then injected.</summary>
        public Component InstantiateComponent(Type componentType, GameObject gameObject)
        {
            var c = gameObject.AddComponent(componentType);
            Inject(c);
            return c;
        }
        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform) => Spawn(prefab, parentTransform, null, null, null);
        public T InstantiatePrefabResourceForComponent<T>(string resourcePath) => (T)(object)FromPrefab(resourcePath, typeof(T), null, null);

        /// <summary>Clones the prefab inactive, injects every MonoBehaviour in the clone, then activates it, so Awake sees the injected fields.</summary>
        GameObject Spawn(Object prefab, Transform parent, Type want, InjectContext ctx, Action<object> early)
        {
            var src = prefab as GameObject ?? ((Component)prefab).gameObject;
            bool was = src.activeSelf;
            src.SetActive(false);
            GameObject go;
            try { go = Object.Instantiate(src, parent); } finally { src.SetActive(was); }
            if (want != null)
            {
                var c = go.GetComponentsInChildren<Component>(true).FirstOrDefault(want.IsInstanceOfType) ?? go.AddComponent(want); // a blank prefab gets the component
                early?.Invoke(c);
            }
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) InjectMembers(mb, null, ctx);
            go.SetActive(was);
            return go;
        }
        internal Component FromPrefab(string path, Type type, InjectContext ctx, Action<object> early)
        {
            Component c = null;
            Spawn(Resources.Load<GameObject>(path), null, type, ctx, x => { c = (Component)x; early?.Invoke(x); });
            return c;
        }

        /// <summary>Builds a new object: constructor injection (typed extra arguments first), then fields and [Inject] methods.</summary>
        internal object Create(Type type, IEnumerable<object> args, InjectContext parent, Action<object> early, string goName)
        {
            // Null extra arguments are dropped. Any left unmatched after the constructor, fields
            // and methods are silently ignored, while Zenject throws for unnecessary parameters.
            var extra = args?.Where(a => a != null).ToList();
            object o;
            if (typeof(Component).IsAssignableFrom(type))
            {
                // a Component cannot be built with new: it gets a new GameObject, injected before it is activated (Awake/OnEnable)
                var go = new GameObject(goName ?? type.Name);
                go.SetActive(false);
                o = go.AddComponent(type);
                early?.Invoke(o);
                InjectMembers(o, extra, parent);
                go.SetActive(true);
                return o;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else
            {
                var all = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var pub = all.Where(c => c.IsPublic).ToArray();
                var ctor = all.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                    ?? (all.Length == 1 ? all[0] : pub.Length == 1 ? pub[0] : all.OrderBy(c => c.GetParameters().Length).FirstOrDefault());
                if (ctor == null) throw new ZenjectException($"No constructor for {type}");
                var ps = ctor.GetParameters().Select(p => Value(p, null, type, parent, extra)).ToArray();
                try { o = ctor.Invoke(ps); }
                catch (TargetInvocationException e) { throw new ZenjectException($"Error constructing {type}", e.InnerException); }
            }
            early?.Invoke(o);
            InjectMembers(o, extra, parent);
            return o;
        }

        object Value(ParameterInfo p, object obj, Type objType, InjectContext parent, List<object> extra)
        {
            bool opt = p.HasDefaultValue || (p.GetCustomAttribute<InjectAttribute>()?.Optional ?? false);
            var v = Value(p.ParameterType, p.Name, opt, obj, objType, parent, extra);
            return v == null && p.HasDefaultValue ? p.DefaultValue : v;
        }
        object Value(Type type, string name, bool optional, object obj, Type objType, InjectContext parent, List<object> extra)
        {
            int i = extra?.FindIndex(type.IsInstanceOfType) ?? -1;
            if (i >= 0) { var a = extra[i]; extra.RemoveAt(i); return a; }
            return Resolve(new InjectContext { Container = this, MemberType = type, MemberName = name, ObjectType = objType, ObjectInstance = obj, ParentContext = parent, Optional = optional });
        }

        static IEnumerable<Type> Chain(Type t) { var l = new List<Type>(); for (; t != null && t != typeof(object); t = t.BaseType) l.Insert(0, t); return l; }
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Fills [Inject]/[InjectOptional] fields (private, readonly and base-class ones too), then calls [Inject] methods, base class first.</summary>
        void InjectMembers(object o, List<object> extra, InjectContext parent)
        {
            if (o == null) throw new ArgumentNullException(nameof(o));
            Queue.Remove(o);
            var type = o.GetType();
            if (!s_Fields.TryGetValue(type, out var fields))
            {
                // Only fields and methods are scanned. [Inject] properties, which Zenject fills,
                // are left untouched even though the attribute may be placed on them.
                s_Fields[type] = fields = Chain(type).SelectMany(t => t.GetFields(Declared))
                    .Select(f => (f, a: f.GetCustomAttribute<InjectAttribute>())).Where(x => x.a != null).Select(x => (x.f, x.a.Optional)).ToArray();
                s_Methods[type] = Chain(type).SelectMany(t => t.GetMethods(Declared)).Where(m => m.IsDefined(typeof(InjectAttribute))).ToArray();
            }
            foreach (var (f, opt) in fields) f.SetValue(o, Value(f.FieldType, f.Name, opt, o, type, parent, extra));
            foreach (var m in s_Methods[type])
            {
                var ps = m.GetParameters().Select(p => Value(p, o, type, parent, extra)).ToArray();
                try { m.Invoke(o, ps); }
                catch (TargetInvocationException e) { throw new ZenjectException($"Error in {type.Name}.{m.Name}", e.InnerException); }
            }
        }

        // ---- scene support ----
        internal IEnumerable<GameObject> Roots() => (Scene ?? SceneManager.GetActiveScene()).GetRootGameObjects();
        internal object FromHierarchy(Type type, bool includeInactive, InjectContext ctx)
        {
            var hit = Roots().SelectMany(g => g.GetComponentsInChildren<Component>(includeInactive))
                .FirstOrDefault(c => type.IsInstanceOfType(c) && !ReferenceEquals(c, ctx.ObjectInstance));
            if (hit == null) return Missing(ctx, $"No {type.Name} in the scene hierarchy{ctx.Where}");
            return hit; // a scene object is handed out as it is: it gets injected in the scene pass (injecting it here first makes cycles the game does not expect)
        }
        /// <summary>
        /// After install, in Zenject's order: its kernel (bound before the installers) creates every IInitializable and
        /// IDisposable binding, then the NonLazy bindings are resolved (optionally), then the scene objects not yet
        /// injected are injected. A scene object handed out earlier by FromComponentInHierarchy is injected only then.
        /// </summary>
        internal (IList init, IList disp) ResolveRoots()
        {
            var init = ResolveAll(typeof(IInitializable));
            var disp = ResolveAll(typeof(IDisposable));
            foreach (var b in _bindings.ToList()) if (b.NonLazy) b.Get(Ctx(b.Contracts[0], true));
            while (Queue.Count > 0) Inject(Queue[0]);
            return (init, disp);
        }
    }
}
