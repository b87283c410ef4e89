// Stand-in for Unity's immediate-mode GUI and gizmos (GUI, GUIStyle, Event, Gizmos, RectOffset): they keep their settings and draw nothing.
namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

    // No GUI pass runs, so there is no current event.
    public sealed class Event
    {
        public static Event current => null;
        public EventType type;
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor }; fontSize = other.fontSize; }
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
    }

    public class GUI
    {
        public static Color color = Color.white;
        public static int depth;
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) { }
    }

    public class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawGUITexture(Rect screenRect, Texture texture) { }
    }

    [System.Serializable] public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }
}
