// Stand-in for Unity's Camera, Screen, Cursor, Canvas and CanvasGroup: a camera projects points with a plain perspective and renders nothing.
namespace UnityEngine
{
    public enum CursorMode { Auto, ForceSoftware }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    // A fixed 1920x1080 screen.
    public sealed class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static bool fullScreen = true;
    }

    public class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    // Perspective camera looking along its transform's forward axis; the screen is Screen's size (or the target texture's).
    public sealed class Camera : Behaviour
    {
        float? m_Aspect;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float aspect { get => m_Aspect ?? (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        public RenderTexture targetTexture;
        public DepthTextureMode depthTextureMode;
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        static readonly System.Collections.Generic.List<Camera> s_All = new System.Collections.Generic.List<Camera>();
        public Camera() { s_All.Add(this); }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                s_All.RemoveAll(c => c == null);
                return s_All.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
            }
        }
        // Nothing renders, so the camera being rendered with is taken to be the main one.
        public static Camera current => main;

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // x, y in pixels, z = distance in front of the camera along its forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float sx = l.x / (l.z * TanHalf * aspect), sy = l.y / (l.z * TanHalf);
            return new Vector3((sx + 1f) * 0.5f * pixelWidth, (sy + 1f) * 0.5f * pixelHeight, l.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var d = new Vector3((2f * pos.x / pixelWidth - 1f) * TanHalf * aspect, (2f * pos.y / pixelHeight - 1f) * TanHalf, 1f);
            var w = transform.rotation * d;
            return new Ray(transform.position + w * nearClipPlane, w);
        }

        public void RenderDontRestore() { }
    }

    public sealed class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }
}
