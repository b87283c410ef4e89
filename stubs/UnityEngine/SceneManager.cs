// Stand-in for Unity's UnityEngine.SceneManagement and AsyncOperation (the engine is not rebuilt here): scenes are built by code the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>A new operation is finished unless its maker says otherwise (scene loads wait for the next frame).</summary>
        public AsyncOperation() { isDone = true; progress = 1f; }
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; progress = 1f; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public string name => SceneManager.s_Names.TryGetValue(m_Handle, out var n) ? n : null;
        public int buildIndex => SceneManager.s_Order.IndexOf(name);
        public bool isLoaded => m_Handle != 0 && SceneManager.s_Loaded.Contains(m_Handle);
        public bool IsValid() => m_Handle != 0;
        public GameObject[] GetRootGameObjects()
        {
            var h = m_Handle;
            return EngineLoop.LiveObjects().Where(g => g.m_Scene.m_Handle == h && g.transform.parent == null).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object o) => o is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        internal static readonly List<string> s_Order = new List<string>();
        internal static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        internal static readonly HashSet<int> s_Loaded = new HashSet<int>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_Pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static int s_NextHandle;
        static Scene s_Active;
        internal static Scene s_Building, s_DontDestroyScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() => Reset();
        internal static void Reset()
        {
            s_Names.Clear(); s_Loaded.Clear(); s_Pending.Clear(); s_NextHandle = 0;
            s_DontDestroyScene = NewScene("DontDestroyOnLoad");
            s_Active = s_Building = NewScene("Untitled");
        }
        static Scene NewScene(string name) { var s = new Scene(++s_NextHandle); s_Names[s.m_Handle] = name; s_Loaded.Add(s.m_Handle); return s; }

        /// <summary>Host: LoadScene(name) runs <paramref name="build"/>; objects created while it runs belong to that scene.</summary>
        public static void RegisterScene(string name, Action build)
        {
            s_Builders[name] = build;
            if (!s_Order.Contains(name)) s_Order.Add(name);
        }

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(int sceneBuildIndex) => LoadScene(s_Order[sceneBuildIndex]);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (EngineLoop.s_InStep) EngineLoop.s_EndOfFrame += () => Load(sceneName, mode); // as in Unity, the old scene lives to the end of the frame
            else Load(sceneName, mode);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation { isDone = false, progress = 0.9f };
            s_Pending.Add((sceneName, mode, op));
            return op;
        }

        internal static void RunPending()
        {
            // Every pending load whose activation is allowed runs in one call and blocked ones are
            // skipped; in Unity a load held back by allowSceneActivation blocks the loads queued
            // after it.
            foreach (var p in s_Pending.ToArray())
                if (p.op.allowSceneActivation) { s_Pending.Remove(p); Load(p.name, p.mode); p.op.Complete(); }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            // An unregistered name throws here, and so does an out-of-range index passed to
            // LoadScene(int), while Unity logs an error and loads nothing.
            if (!s_Builders.TryGetValue(name, out var build)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been registered by the host.");
            if (mode == LoadSceneMode.Single)
                foreach (var h in s_Loaded.ToArray()) if (h != s_DontDestroyScene.m_Handle) Unload(new Scene(h));
            var scene = NewScene(name);
            if (mode == LoadSceneMode.Single) s_Active = scene;
            var before = s_Building;
            s_Building = scene;
            EngineLoop.s_Deferring = true;
            try { build?.Invoke(); }
            finally { s_Building = mode == LoadSceneMode.Single ? scene : before; EngineLoop.s_Deferring = false; }
            EngineLoop.AwakenDeferred();
            sceneLoaded?.Invoke(scene, mode);
        }
        static void Unload(Scene scene)
        {
            foreach (var go in scene.GetRootGameObjects()) Object.DestroyImmediate(go);
            s_Loaded.Remove(scene.m_Handle);
        }
    }
}
