// Stand-in for the Unity engine's player loop and object registry (the engine is not rebuilt here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The frame loop the host drives: one <see cref="Step"/> is one frame.</summary>
    public static class EngineLoop
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Object> s_Assets = new List<Object>();
        static readonly List<(Object obj, float at)> s_PendingDestroy = new List<(Object, float)>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_Invokes = new List<Invocation>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static bool s_InStep, s_Deferring;
        internal static Action s_EndOfFrame;

        class Invocation { public MonoBehaviour mb; public string method; public float at, repeat; }

        public static bool QuitRequested { get; internal set; }

        /// <summary>Clears every object, scene, coroutine, timer and input state.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects) { foreach (var c in go.m_Components) c.m_Destroyed = true; go.m_Destroyed = true; } // gone with the old program: statics holding them read null
            s_Objects.Clear(); s_Assets.Clear(); s_PendingDestroy.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
            s_InStep = s_Deferring = false; s_EndOfFrame = null; QuitRequested = false;
            Time.Reset(); Input.Reset(); SceneManager.Reset(); Resources.Reset();
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            s_InStep = true;
            try
            {
                SceneManager.RunPending();
                foreach (var mb in Behaviours()) if (!mb.m_Started && mb.m_Awoken && !mb.m_Destroyed && mb.isActiveAndEnabled) { mb.m_Started = true; CallMessage(mb, "Start"); }
                var live = Behaviours(); // one list for the frame's messages; what starts later in the frame has not started yet
                Time.s_FixedAcc += Time.deltaTime;
                // Catch-up is capped at eight FixedUpdate steps a frame, and the time not yet run
                // stays in s_FixedAcc for later frames. Unity bounds catch-up through
                // Time.maximumDeltaTime instead.
                for (int n = 0; Time.s_FixedAcc >= Time.fixedDeltaTime && n < 8; n++)
                {
                    Time.s_FixedAcc -= Time.fixedDeltaTime; Time.s_InFixed = true;
                    try { Broadcast(live, "FixedUpdate"); } finally { Time.s_InFixed = false; }
                    Time.fixedTime += Time.fixedDeltaTime;
                }
                Broadcast(live, "Update");
                RunCoroutines(false);
                RunInvokes();
                Broadcast(live, "LateUpdate");
                foreach (var mb in live) // each enabled camera "renders": OnPostRender on the behaviours beside it
                    if (mb.m_Started && mb.m_Enabled && !mb.m_Destroyed && FindMethod(mb.GetType(), "OnPostRender") != null && mb.GetComponent<Camera>() is Camera c && c.isActiveAndEnabled) CallMessage(mb, "OnPostRender");
                // Unity may call OnGUI several times a frame, once per GUI event such as layout
                // and repaint; here it is always called once a frame.
                Broadcast(live, "OnGUI"); // the immediate-mode GUI pass (it draws nothing here)
                RunCoroutines(true);
                var eof = s_EndOfFrame; s_EndOfFrame = null; eof?.Invoke();
                // A destroy whose time has come is carried out here, after LateUpdate, OnGUI and
                // the end-of-frame work, and one requested outside Step waits for the next Step.
                // Unity finishes a Destroy after the current Update loop and before rendering.
                foreach (var p in s_PendingDestroy.ToArray())
                    if (p.at <= Time.time) { s_PendingDestroy.Remove(p); DestroyNow(p.obj); }
            }
            finally { s_InStep = false; }
            Time.Advance();
            Input.EndFrame();
        }

        /// <summary>Live behaviours on active objects, in creation order, ordered by [DefaultExecutionOrder].</summary>
        static List<MonoBehaviour> Behaviours()
        {
            var r = new List<MonoBehaviour>();
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.activeInHierarchy)
                    foreach (var c in go.m_Components)
                        if (c is MonoBehaviour mb && !mb.m_Destroyed) r.Add(mb);
            return r.OrderBy(mb => Order(mb.GetType())).ToList();
        }
        static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();
        static int Order(Type t)
        {
            if (!s_Order.TryGetValue(t, out var o))
                s_Order[t] = o = ((DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true))?.order ?? 0;
            return o;
        }
        static void Broadcast(List<MonoBehaviour> live, string message)
        {
            foreach (var mb in live)
                if (mb.m_Started && mb.m_Enabled && !mb.m_Destroyed && FindMethod(mb.GetType(), message) != null && mb.m_GameObject.activeInHierarchy) CallMessage(mb, message);
        }

        // ---- messages found by name, private ones too ----
        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (s_Methods.TryGetValue((t, name), out var m)) return m;
            for (var b = t; b != null && m == null && b != typeof(MonoBehaviour) && b != typeof(ScriptableObject); b = b.BaseType)
                m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
            return s_Methods[(t, name)] = m;
        }
        /// <summary>Calls the named parameterless method if the type has one; an IEnumerator it returns from Start runs as a coroutine.</summary>
        internal static object CallMessage(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try
            {
                var r = m.Invoke(target, null);
                if (r is IEnumerator e && target is MonoBehaviour mb && name == "Start") StartCoroutine(mb, e);
                return r;
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return null; }
        }

        // ---- registry ----
        internal static void Register(GameObject go) { go.m_Scene = SceneManager.s_Building; s_Objects.Add(go); }
        internal static void RegisterAsset(Object o) => s_Assets.Add(o);
        internal static GameObject NewAsset(string name) { var g = new GameObject(name); s_Objects.Remove(g); g.m_IsAsset = true; return g; }
        internal static IEnumerable<GameObject> LiveObjects() { foreach (var g in s_Objects) if (!g.m_Destroyed) yield return g; }
        internal static Object[] FindLive(Type type, bool includeInactive)
        {
            var r = new List<Object>();
            foreach (var go in s_Objects)
            {
                if (go.m_Destroyed || !includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) r.Add(go);
                foreach (var c in go.m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) r.Add(c);
            }
            foreach (var a in s_Assets) if (type.IsInstanceOfType(a) && !a.m_Destroyed) r.Add(a);
            return r.ToArray();
        }
        internal static Object[] FindAll(Type type) => FindLive(type, true).Concat(Resources.LoadedAssets(type)).Distinct().ToArray();

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) go.SwapToRectTransform();
                return go.transform;
            }
            var c = CreateComponent(go, type);
            if (c is MonoBehaviour mb && go.activeInHierarchy && !go.m_IsAsset && !s_Deferring) Awaken(mb);
            return c;
        }
        static Component CreateComponent(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            return c;
        }
        /// <summary>While a scene is built, Awake/OnEnable wait (as if the scene's fields were loaded first); then they run in execution order.</summary>
        internal static void AwakenDeferred()
        {
            s_Deferring = false;
            foreach (var mb in Behaviours()) if (!mb.m_Awoken && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) Awaken(mb);
        }
        static void Awaken(MonoBehaviour mb)
        {
            if (s_Deferring) return;
            if (!mb.m_Awoken) { mb.m_Awoken = true; CallMessage(mb, "Awake"); }
            if (mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) CallMessage(mb, "OnEnable");
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy || mb.m_GameObject.m_IsAsset) return;
            if (mb.m_Enabled) Awaken(mb);
            else if (mb.m_Awoken) CallMessage(mb, "OnDisable");
        }
        internal static void OnActiveChanged(GameObject go, bool nowActive)
        {
            if (go.m_IsAsset) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    if (nowActive) Awaken(mb);
                    else if (mb.m_Awoken && mb.m_Enabled) { CallMessage(mb, "OnDisable"); StopCoroutines(mb, x => true); }
                }
            foreach (var ch in go.transform.m_Children.ToArray()) if (ch.gameObject.m_ActiveSelf) OnActiveChanged(ch.gameObject, nowActive);
        }

        // ---- destroying ----
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj == null) return;
            s_PendingDestroy.Add((obj, Time.time + delay));
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) { DisableTree(go); DestroyTree(go); go.transform.m_Parent?.m_Children.Remove(go.transform); return; }
            // Destroying a Transform here destroys its whole GameObject. Unity refuses to destroy
            // a Transform component and logs an error instead.
            if (obj is Transform tr) { DestroyNow(tr.gameObject); return; }
            if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_Awoken && mb.m_Enabled && mb.m_GameObject.activeInHierarchy) CallMessage(mb, "OnDisable");
                    if (mb.m_Awoken) CallMessage(mb, "OnDestroy");
                    StopCoroutines(mb, x => true); CancelInvoke(mb, null);
                }
                c.m_Destroyed = true;
                c.m_GameObject?.m_Components.Remove(c);
                return;
            }
            if (obj is ScriptableObject) CallMessage(obj, "OnDestroy");
            obj.m_Destroyed = true;
            s_Assets.Remove(obj);
        }
        static void DisableTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Awoken && mb.m_Enabled && !mb.m_Destroyed) CallMessage(mb, "OnDisable");
            foreach (var ch in go.transform.m_Children.ToArray()) DisableTree(ch.gameObject);
        }
        static void DestroyTree(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    if (mb.m_Awoken) CallMessage(mb, "OnDestroy");
                    StopCoroutines(mb, x => true); CancelInvoke(mb, null);
                }
            foreach (var ch in go.transform.m_Children.ToArray()) DestroyTree(ch.gameObject);
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }
        internal static void DontDestroy(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The move is applied to the root of the object's hierarchy, so a child drags its
            // whole tree into the kept scene. Unity's DontDestroyOnLoad works only on root
            // GameObjects, or components on them, and warns otherwise.
            if (go != null) go.transform.root.SetScene(SceneManager.s_DontDestroyScene);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine(mb, routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }
        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in s_Coroutines.ToArray()) if (c.m_Owner == mb && which(c)) { c.m_Done = true; s_Coroutines.Remove(c); }
        }
        static bool Waiting(Coroutine co, bool endOfFrame)
        {
            switch (co.m_Wait)
            {
                case null: return endOfFrame;
                case WaitForEndOfFrame _: return !endOfFrame;
                case WaitForSeconds _: return endOfFrame || Time.time < co.m_WaitUntil;
                case Coroutine other: return endOfFrame || !other.m_Done;
                case AsyncOperation op: return endOfFrame || !op.isDone;
                // Anything else yielded, such as a WaitForFixedUpdate object that is not an
                // IEnumerator, is treated like null: it resumes after the next frame's Update.
                // Unity resumes WaitForFixedUpdate right after FixedUpdate.
                default: return endOfFrame;
            }
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Owner.m_Destroyed || Waiting(co, endOfFrame) || !endOfFrame && co.m_Frame == Time.frameCount) continue;
                Advance(co);
            }
        }
        /// <summary>Moves the routine on until it yields something to wait on.</summary>
        static void Advance(Coroutine co)
        {
            co.m_Frame = Time.frameCount;
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { co.m_Done = true; s_Coroutines.Remove(co); return; }
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.m_Done = true; s_Coroutines.Remove(co); return; }
                if (co.m_Done) return;
                if (!more) { co.m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                if (y is WaitForSeconds w) co.m_WaitUntil = Time.time + w.m_Seconds;
                return;
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat) =>
            s_Invokes.Add(new Invocation { mb = mb, method = method, at = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string method) => s_Invokes.RemoveAll(i => i.mb == (object)mb && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => s_Invokes.Any(i => i.mb == (object)mb && (method == null || i.method == method));
        static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
            {
                if (i.mb.m_Destroyed) { s_Invokes.Remove(i); continue; }
                if (i.at > Time.time || !s_Invokes.Contains(i)) continue;
                if (i.repeat > 0) i.at += i.repeat; else s_Invokes.Remove(i);
                CallMessage(i.mb, i.method);
            }
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                var copy = CloneTree(srcGo, map);
                foreach (var kv in map) if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map, 0);
                copy.name = srcGo.name + "(Clone)";
                var t = copy.transform;
                if (parent != null)
                {
                    if (pos.HasValue || worldStays) { t.SetParentRaw(parent); t.position = pos ?? srcGo.transform.position; t.rotation = rot ?? srcGo.transform.rotation; }
                    else t.SetParentRaw(parent);
                }
                else if (pos.HasValue) { t.m_LocalPosition = pos.Value; t.m_LocalRotation = rot.Value; }
                if (copy.activeInHierarchy) AwakenTree(copy);
                return map[original];
            }
            var clone = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, clone, new Dictionary<Object, Object> { { original, clone } }, 0);
            clone.name = original.name + "(Clone)";
            return clone;
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform) { tag = src.tag, layer = src.layer, isStatic = src.isStatic };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            src.transform.CopyLocal(go.transform);
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
                if (!(c is Transform) && !c.m_Destroyed)
                {
                    var nc = CreateComponent(go, c.GetType());
                    if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                    map[c] = nc;
                }
            foreach (var ch in src.transform.m_Children)
                if (!ch.gameObject.m_Destroyed) CloneTree(ch.gameObject, map).transform.SetParentRaw(go.transform);
            return go;
        }
        static void AwakenTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb && !mb.m_Destroyed) Awaken(mb);
            foreach (var ch in go.transform.m_Children.ToArray()) if (ch.gameObject.m_ActiveSelf) AwakenTree(ch.gameObject);
        }

        /// <summary>Copies the fields Unity serializes: public or [SerializeField], not [NonSerialized]; object references inside the copied tree are remapped.</summary>
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || !IsSerializableType(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
        }
        /// <summary>Unity's rule for a field type it saves.</summary>
        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableElement(t.GetGenericArguments()[0]);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.IsInterface || t.IsAbstract || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Namespace == "UnityEngine";
        }
        static bool SerializableElement(Type e) => !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(e);
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null reference stays null in the copy, and a value deeper than ten levels is
            // shared rather than copied. Unity's serializer gives a null field of a serializable
            // class a fresh default instance in the clone, and it stops at its own depth limit of
            // ten with a warning.
            if (v == null || depth > 10) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) nl.Add(CopyValue(x, map, depth + 1));
                return nl;
            }
            if (t.IsValueType) return v;
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return v;
            var n = Activator.CreateInstance(t, true);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}
