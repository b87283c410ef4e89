// Stand-in for Zenject's SignalBus, SignalBusInstaller, DeclareSignal and MemoryPool; includes the (signal, id) overloads of the game's modified Zenject.
using System;
using System.Collections.Generic;

namespace Zenject
{
    /// <summary>Handlers per (signal type, id). A handler subscribed twice is kept once; firing dispatches on the signal's type.</summary>
    public class SignalBus
    {
        class Sub { public object Key; public Action<object> Call; }
        readonly Dictionary<(Type, object), List<Sub>> _subs = new Dictionary<(Type, object), List<Sub>>();

        List<Sub> Get(Type t, object id) { if (!_subs.TryGetValue((t, id), out var l)) _subs[(t, id)] = l = new List<Sub>(); return l; }
        void Add(Type t, object id, object key, Action<object> call) { var l = Get(t, id); if (!l.Exists(s => s.Key.Equals(key))) l.Add(new Sub { Key = key, Call = call }); }
        void Remove(Type t, object id, object key) => Get(t, id).RemoveAll(s => s.Key.Equals(key));
        void Raise(Type t, object signal, object id)
        {
            var l = Get(t, id);
            foreach (var s in l.ToArray()) if (l.Contains(s)) s.Call(signal); // one unsubscribed by an earlier handler is skipped
        }

        public void Fire<TSignal>() => Raise(typeof(TSignal), typeof(TSignal).GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(typeof(TSignal)) : null, null);
        public void Fire<TSignal>(TSignal signal) => Raise(typeof(TSignal), signal, null);
        /// <summary>Dispatches on the runtime type of the signal.</summary>
        public void Fire(object signal, object identifier = null) => Raise(signal.GetType(), signal, identifier);

        public void Subscribe<TSignal>(Action callback, object identifier = null) => Add(typeof(TSignal), identifier, callback, _ => callback());
        public void Subscribe<TSignal>(Action<TSignal> callback, object identifier = null) => Add(typeof(TSignal), identifier, callback, o => callback((TSignal)o));
        public void Subscribe(Type signalType, Action<object> callback) => Add(signalType, null, callback, callback);
        public void TryUnsubscribe<TSignal>(Action callback, object identifier = null) => Remove(typeof(TSignal), identifier, callback);
        public void TryUnsubscribe<TSignal>(Action<TSignal> callback, object identifier = null) => Remove(typeof(TSignal), identifier, callback);
        public void TryUnsubscribe(Type signalType, Action<object> callback) => Remove(signalType, null, callback);
    }

    public class SignalBusInstaller
    {
        public static void Install(DiContainer container) => container.Bind<SignalBus>().AsSingle();
    }

    public class DeclareSignalBinder
    {
        /// <summary>Firing with no subscriber is fine (this stand-in never requires one).</summary>
        public DeclareSignalBinder OptionalSubscriber() => this;
    }

    public static class SignalExtensions
    {
        public static DeclareSignalBinder DeclareSignal<TSignal>(this DiContainer container) => new DeclareSignalBinder();
    }

    /// <summary>Keeps despawned items for reuse; new ones come from the method given to BindMemoryPool().FromMethod.</summary>
    public class MemoryPool<TValue>
    {
        internal Func<TValue> Factory;
        readonly Stack<TValue> _free = new Stack<TValue>();
        public TValue Spawn() => _free.Count > 0 ? _free.Pop() : Factory();
        public void Despawn(TValue item) { if (!_free.Contains(item)) _free.Push(item); }
    }
}
