// Stand-in for Unity's UnityEngine.Resources and TextAsset (the engine is not rebuilt here): files under Assets/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string m_Text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text; }
        public string text => m_Text;
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(m_Text);
        public override string ToString() => m_Text;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<string, Action<GameObject>> s_Prefabs = new Dictionary<string, Action<GameObject>>();
        static readonly string[] s_TextExt = { ".txt", ".json", ".xml", ".csv", ".bytes", ".html", ".htm", ".yaml", ".md" };

        internal static void Reset() => s_Cache.Clear();
        internal static IEnumerable<Object> LoadedAssets(Type type) => s_Cache.Values.Where(o => o != null && type.IsInstanceOfType(o));
        static string Root => Path.Combine(Application.dataPath, "Resources");

        /// <summary>Host: the blank GameObject a prefab path gives is passed to <paramref name="fill"/> (to add the components its users look for).</summary>
        public static void RegisterPrefab(string path, Action<GameObject> fill) => s_Prefabs[path] = fill;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = (path, systemTypeInstance);
            if (s_Cache.TryGetValue(key, out var hit) && hit != null) return hit;
            string file = FindFile(path);
            Object o;
            // A GameObject or Object with no file gives a placeholder, and any other type gives a
            // blank instance even when no file exists; Unity returns null when nothing is at the
            // path.
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object) && file != null && s_TextExt.Contains(Path.GetExtension(file).ToLowerInvariant()))
                o = file == null ? null : new TextAsset(File.ReadAllText(file));
            else if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object))
                o = file == null || Path.GetExtension(file) == ".prefab" ? Placeholder(path) : null;
            else o = Blank(systemTypeInstance);
            if (o != null) { o.name = Path.GetFileName(path); s_Cache[key] = o; }
            return o;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return Array.Empty<Object>();
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta"))
                .Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), systemTypeInstance)).Where(o => o != null).ToArray();
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Cast<T>(EngineLoop.FindAll(typeof(T)));
        public static Object[] FindObjectsOfTypeAll(Type type) => EngineLoop.FindAll(type);
        /// <summary>
        /// Nothing is freed and the load cache stays, while Unity releases assets no longer
        /// referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        public static void UnloadAsset(Object assetToUnload) { }

        static string FindFile(string path)
        {
            var full = Path.Combine(Root, path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"));
        }
        static GameObject Placeholder(string path)
        {
            var go = EngineLoop.NewAsset(Path.GetFileName(path));
            if (s_Prefabs.TryGetValue(path, out var fill)) fill(go);
            return go;
        }
        /// <summary>A blank object of the type, made with its shortest constructor (sizes 2, other arguments default).</summary>
        static Object Blank(Type t)
        {
            if (t.IsAbstract) return null;
            var c = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(k => k.GetParameters().Length).FirstOrDefault();
            if (c == null) return null;
            return (Object)c.Invoke(c.GetParameters().Select(p => p.ParameterType == typeof(int) ? 2 : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
        }
    }
}
