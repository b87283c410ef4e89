// Stand-in for Zenject's binder chain (Bind<T>().FromX().AsY().When().WithArguments().NonLazy()); the type names are the ones the game names.
using System;
using UnityEngine;

namespace Zenject
{
    public class NonLazyBinder
    {
        internal readonly DiContainer C; internal readonly Binding B;
        internal NonLazyBinder(DiContainer c, Binding b) { C = c; B = b; }
        /// <summary>Resolved once after the installers have run.</summary>
        public void NonLazy() => B.NonLazy = true;
    }

    public class ConditionCopyNonLazyBinder : NonLazyBinder
    {
        internal ConditionCopyNonLazyBinder(DiContainer c, Binding b) : base(c, b) { }
        /// <summary>The binding applies only to requests the condition accepts.</summary>
        public ConditionCopyNonLazyBinder When(Func<InjectContext, bool> condition) { B.Condition = condition; return this; }
    }

    public class ArgConditionCopyNonLazyBinder : ConditionCopyNonLazyBinder
    {
        internal ArgConditionCopyNonLazyBinder(DiContainer c, Binding b) : base(c, b) { }
        /// <summary>Typed extra arguments for the constructor and [Inject] members.</summary>
        public ConditionCopyNonLazyBinder WithArguments(params object[] args) { B.Args = args; return this; }
    }

    public class ScopeConcreteIdArgConditionCopyNonLazyBinder : ArgConditionCopyNonLazyBinder
    {
        internal ScopeConcreteIdArgConditionCopyNonLazyBinder(DiContainer c, Binding b) : base(c, b) { }
        /// <summary>One instance, shared by every contract of this binding.</summary>
        public ArgConditionCopyNonLazyBinder AsSingle() { B.Single = true; return this; }
        public ArgConditionCopyNonLazyBinder AsTransient() { B.Single = false; return this; }
        public ScopeConcreteIdArgConditionCopyNonLazyBinder WithGameObjectName(string gameObjectName) { B.GoName = gameObjectName; return this; }
    }

    public class FromBinder : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        internal FromBinder(DiContainer c, Binding b) : base(c, b) { }
        internal ScopeConcreteIdArgConditionCopyNonLazyBinder From(Func<InjectContext, Action<object>, object> make) { B.Make = make; return this; }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNew() => this;
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(object instance) => From((ctx, e) => instance);
        /// <summary>The first matching component under the scene's root objects, other than the object asking. The only overload: the game finds it with GetMethod.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInHierarchy(bool includeInactive = true) =>
            From((ctx, e) => C.FromHierarchy(B.Concrete, includeInactive, ctx));
        /// <summary>A new root GameObject (named after the type unless WithGameObjectName) with the component, injected before Awake.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject() => this;
        /// <summary>An injected copy of the Resources prefab; a blank prefab (no file) gets the component added.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInNewPrefabResource(string resourcePath) =>
            From((ctx, e) => C.FromPrefab(resourcePath, B.Concrete, ctx, e));
        /// <summary>The ScriptableObject asset itself (not a copy), injected.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromScriptableObjectResource(string resourcePath) =>
            From((ctx, e) => { var so = Resources.Load(resourcePath, B.Concrete); e(so); C.Inject(so); return so; });
    }

    public class FromBinderGeneric<TContract> : FromBinder
    {
        internal FromBinderGeneric(DiContainer c, Binding b) : base(c, b) { }
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod(Func<InjectContext, TContract> method) => From((ctx, e) => method(ctx));
        /// <summary>Resolves TObj (for the same requester) and returns what the getter reads from it; null when an optional TObj is missing.</summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromResolveGetter<TObj>(Func<TObj, TContract> method) =>
            From((ctx, e) => C.Resolve(ctx.With(typeof(TObj))) is TObj o ? method(o) : default);
    }

    public class ConcreteIdBinderGeneric<TContract> : FromBinderGeneric<TContract>
    {
        internal ConcreteIdBinderGeneric(DiContainer c, Binding b) : base(c, b) { }
        public FromBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TContract { B.Concrete = typeof(TConcrete); return new FromBinderGeneric<TConcrete>(C, B); }
    }

    public class MemoryPoolBinder<TItem> : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        internal Func<DiContainer, TItem> Method;
        internal MemoryPoolBinder(DiContainer c, Binding b) : base(c, b) { }
        /// <summary>How the pool makes a new item when none is free.</summary>
        public ConditionCopyNonLazyBinder FromMethod(Func<DiContainer, TItem> method) { Method = method; return this; }
    }
}
