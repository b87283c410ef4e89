// Stand-in for Unity's UnityEngine.Input and KeyCode (the engine is not rebuilt here): nothing is pressed unless the host presses it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        static readonly HashSet<string> s_Down = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> s_Up = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Host: the named key, button or KeyCode ("Cancel", "return", "LeftShift", "Mouse0") is down during the next frame only.</summary>
        public static void Press(string keyOrButtonName) => s_Down.Add(Norm(keyOrButtonName));
        /// <summary>Host: the key or button is no longer down (a button held only during a UI click).</summary>
        public static void Release(string keyOrButtonName) => s_Down.Remove(Norm(keyOrButtonName));
        /// <summary>Host: the value an axis ("Mouse X", "Mouse ScrollWheel") reads during the next frame.</summary>
        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;
        static string Norm(string n) => n.Replace(" ", "");
        static string Name(KeyCode k) => k.ToString();

        public static Vector3 mousePosition { get; set; }
        public static bool anyKey => s_Down.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;
        public static string inputString => "";

        public static bool GetKey(string name) => s_Down.Contains(Norm(name));
        public static bool GetKey(KeyCode key) => s_Down.Contains(Name(key));
        public static bool GetKeyDown(string name) => GetKey(name);
        public static bool GetKeyDown(KeyCode key) => GetKey(key);
        public static bool GetKeyUp(string name) => s_Up.Contains(Norm(name)) && !GetKey(name); // down last frame, not now
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(Name(key)) && !GetKey(key);
        public static bool GetButton(string buttonName) => GetKey(buttonName);
        public static bool GetButtonDown(string buttonName) => GetKey(buttonName);
        public static bool GetButtonUp(string buttonName) => GetKeyUp(buttonName);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out var v) ? v : 0f;

        internal static void EndFrame() { s_Up.Clear(); s_Up.UnionWith(s_Down); s_Down.Clear(); s_Axes.Clear(); }
        internal static void Reset() { s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); mousePosition = default; }
    }
}
