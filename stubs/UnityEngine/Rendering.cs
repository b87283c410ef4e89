// Stand-in for Unity's rendering types (Mesh, Material, Shader, textures, renderers, lights, settings): they hold their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum LightShadows { None, Hard, Soft }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    // Holds the geometry; getters hand out copies, as Unity does.
    public sealed class Mesh : Object
    {
        Vector3[] m_V = new Vector3[0], m_N = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        int[] m_T = new int[0];
        public Vector3[] vertices { get => (Vector3[])m_V.Clone(); set { m_V = (Vector3[])value?.Clone() ?? new Vector3[0]; RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])m_N.Clone(); set => m_N = (Vector3[])value?.Clone() ?? new Vector3[0]; }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])value?.Clone() ?? new Vector2[0]; }
        public int[] triangles { get => (int[])m_T.Clone(); set => m_T = (int[])value?.Clone() ?? new int[0]; }
        public int vertexCount => m_V.Length;
        public Bounds bounds;

        public void Clear() { m_V = m_N = new Vector3[0]; m_Uv = new Vector2[0]; m_T = new int[0]; bounds = default; }
        public void RecalculateBounds()
        {
            if (m_V.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_V[0], Vector3.zero);
            foreach (var v in m_V) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[m_V.Length];
            for (int i = 0; i + 2 < m_T.Length; i += 3)
            {
                var f = Vector3.Cross(m_V[m_T[i + 1]] - m_V[m_T[i]], m_V[m_T[i + 2]] - m_V[m_T[i]]);
                for (int k = 0; k < 3; k++) n[m_T[i + k]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_N = n;
        }
        /// <summary>
        /// Empty body: no tangents are computed, unlike Unity, which fills the mesh's tangents from
        /// its normals and UVs.
        /// </summary>
        public void RecalculateTangents() { }

        // Concatenates the meshes, each moved by its matrix, into this one.
        public void CombineMeshes(CombineInstance[] combine)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                var m = c.mesh; int start = v.Count;
                foreach (var p in m.m_V) v.Add(c.transform.MultiplyPoint3x4(p));
                if (m.m_N.Length == m.m_V.Length) foreach (var p in m.m_N) n.Add(c.transform.MultiplyVector(p).normalized);
                if (m.m_Uv.Length == m.m_V.Length) uv.AddRange(m.m_Uv);
                foreach (var i in m.m_T) t.Add(i + start);
            }
            vertices = v.ToArray(); triangles = t.ToArray();
            m_N = n.Count == v.Count ? n.ToArray() : new Vector3[0];
            m_Uv = uv.Count == v.Count ? uv.ToArray() : new Vector2[0];
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>
        /// Hands back the shared mesh itself, so edits reach every user of it; Unity's getter first
        /// duplicates the shared mesh for this filter.
        /// </summary>
        public Mesh mesh { get => m_Mesh ??= new Mesh(); set => m_Mesh = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        public bool enabled = true;
        /// <summary>
        /// Returns the stored material, so changes reach every renderer sharing it; Unity's getter
        /// first clones the shared material for this renderer.
        /// </summary>
        public Material material { get => m_Material ??= new Material((Shader)null); set => m_Material = value; }
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        // World bounds of the sibling MeshFilter's mesh (rotation ignored).
        public Bounds bounds
        {
            get
            {
                var m = GetComponent<MeshFilter>()?.sharedMesh;
                return m == null ? new Bounds(transform.position, Vector3.zero)
                    : new Bounds(transform.TransformPoint(m.bounds.center), Vector3.Scale(m.bounds.size, transform.lossyScale));
            }
        }
    }
    public class MeshRenderer : Renderer { }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        /// <summary>
        /// Any name gives a new shader here, while Unity returns null when no shader of that name
        /// is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) { lock (s_Ids) { if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1; return id; } }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public bool enableInstancing;
        public int renderQueue = 2000;
        /// <summary>
        /// These setters and keyword calls store nothing, whereas Unity keeps the values on the
        /// material.
        /// </summary>
        public void SetFloat(string name, float value) { }
        public void SetInt(string name, int value) { }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
        public void SetTextureOffset(int nameID, Vector2 value) { }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
        /// <summary>
        /// Always true here, while in Unity it depends on how the texture was imported or created.
        /// </summary>
        public virtual bool isReadable => true;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;
        public float mipMapBias;
    }

    // Holds its pixels (row by row from the bottom).
    public sealed class Texture2D : Texture
    {
        Color[] m_Px;
        Color[] Px => m_Px ??= new Color[width * height]; // also for textures made without a constructor
        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
        static Texture2D s_White;
        public static Texture2D whiteTexture { get { if (s_White == null) { s_White = new Texture2D(4, 4); s_White.SetPixels(Array.ConvertAll(new Color[16], _ => Color.white)); } return s_White; } }

        internal void Resize(int w, int h) { width = w; height = h; m_Px = new Color[w * h]; }
        /// <summary>
        /// Out-of-range coordinates are always clamped here, while Unity clamps or repeats them
        /// according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => Px[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) Px[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])Px.Clone();
        public void SetPixels(Color[] colors) { if (colors.Length < Px.Length) throw new ArgumentException("Array size must be at least width*height"); Array.Copy(colors, Px, Px.Length); }
        public Color32[] GetPixels32() => Array.ConvertAll(Px, c => (Color32)c);
        public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));
        /// <summary>
        /// Empty body: no pixels are copied, unlike Unity, which reads them from the active render
        /// target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        // Shelf packing in input order; this texture becomes the atlas and the rects come back in 0..1 atlas units.
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            long area = 0; int widest = 1;
            foreach (var t in textures) { area += (long)(t.width + padding) * (t.height + padding); widest = Math.Max(widest, t.width + padding); }
            int w = 1;
            while (w < maximumAtlasSize && ((long)w * w < area || w < widest)) w *= 2;
            var pos = new (int x, int y)[textures.Length];
            int x = 0, y = 0, row = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                var t = textures[i];
                if (x > 0 && x + t.width > w) { x = 0; y += row; row = 0; }
                pos[i] = (x, y); x += t.width + padding; row = Math.Max(row, t.height + padding);
            }
            // Height grows to whatever the rows need and no texture is scaled, while Unity scales
            // the textures down when they don't fit in maximumAtlasSize.
            int h = 1;
            while (h < y + row) h *= 2;
            Resize(w, h);
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                var t = textures[i];
                for (int ty = 0; ty < t.height; ty++)
                    for (int tx = 0; tx < t.width; tx++) SetPixel(pos[i].x + tx, pos[i].y + ty, t.Px[ty * t.width + tx]);
                rects[i] = new Rect((float)pos[i].x / w, (float)pos[i].y / h, (float)t.width / w, (float)t.height / h);
            }
            return rects;
        }
    }

    // LoadImage reads only a PNG's size and leaves the pixels blank.
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Anything that isn't a PNG, a JPG included, gives false here; Unity's LoadImage also
            // decodes JPG.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int Be(int o) => data[o] << 24 | data[o + 1] << 16 | data[o + 2] << 8 | data[o + 3];
            tex.Resize(Be(16), Be(20));
            return true;
        }
        // Writes only the PNG signature and its size (the IHDR chunk; checksums left zero): what LoadImage reads back.
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
            return new byte[] { 137, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }
                .Concat(Be(tex.width)).Concat(Be(tex.height)).Concat(new byte[] { 8, 6, 0, 0, 0, 0, 0, 0, 0 }).ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Depth and format are dropped here, while Unity keeps them on the texture.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public static RenderTexture active;
        public int antiAliasing = 1;
        public bool autoGenerateMips = true;
        public bool useMipMap;
    }

    public sealed class Sprite : Object { }

    public sealed class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public float range = 10f;
        public LightShadows shadows;
        public int cullingMask = -1;
        public float shadowNearPlane = 0.2f;
        public float shadowStrength = 1f;
    }

    public sealed class QualitySettings : Object
    {
        static int level;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public sealed class RenderSettings : Object
    {
        public static float ambientIntensity = 1f;
    }

    public class Graphics
    {
        /// <summary>
        /// Empty body: nothing is drawn into dest, unlike Unity.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// No file is written, while Unity saves a PNG of the screen.
        /// </summary>
        public static void CaptureScreenshot(string filename) { }
    }

    public sealed class SystemInfo
    {
        public static string graphicsDeviceName => "Null Device";
        public static int maxTextureSize => 16384;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 0;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
}
