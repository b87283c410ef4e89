// Stand-in for Unity's UnityEngine.Color and Color32 (the engine is not rebuilt here): RGBA colours, floats in [0, 1].
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;

        public float this[int i]
        {
            get => i switch { 0 => r, 1 => g, 2 => b, 3 => a, _ => throw new IndexOutOfRangeException("Invalid Color index!") };
            set { switch (i) { case 0: r = value; break; case 1: g = value; break; case 2: b = value; break; case 3: a = value; break; default: throw new IndexOutOfRangeException("Invalid Color index!"); } }
        }

        public static Color Lerp(Color x, Color y, float t) => LerpUnclamped(x, y, Mathf.Clamp01(t));
        public static Color LerpUnclamped(Color x, Color y, float t) =>
            new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);

        /// <summary>H, S, V in [0, 1] to an opaque colour.</summary>
        public static Color HSVToRGB(float H, float S, float V)
        {
            if (S == 0f) return new Color(V, V, V);
            float h = (H - MathF.Floor(H)) * 6f;
            int i = (int)MathF.Floor(h) % 6;
            float f = h - MathF.Floor(h), p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
            return i switch
            {
                0 => new Color(V, t, p), 1 => new Color(q, V, p), 2 => new Color(p, V, t),
                3 => new Color(p, q, V), 4 => new Color(t, p, V), _ => new Color(V, p, q),
            };
        }
        public static void RGBToHSV(Color c, out float H, out float S, out float V)
        {
            float max = MathF.Max(c.r, MathF.Max(c.g, c.b)), min = MathF.Min(c.r, MathF.Min(c.g, c.b)), d = max - min;
            V = max;
            S = max > 0f ? d / max : 0f;
            if (d <= 0f) { H = 0f; return; }
            float h = max == c.r ? (c.g - c.b) / d : max == c.g ? 2f + (c.b - c.r) / d : 4f + (c.r - c.g) / d;
            h /= 6f;
            H = h < 0f ? h + 1f : h;
        }

        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(Color x, float f) => new Color(x.r * f, x.g * f, x.b * f, x.a * f);
        public static Color operator *(float f, Color x) => x * f;
        public static Color operator /(Color x, float f) => new Color(x.r / f, x.g / f, x.b / f, x.a / f);
        public static bool operator ==(Color x, Color y) => (Vector4)x == (Vector4)y;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);

        public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => $"RGBA({r.ToString("F3", Vector3.Fmt0)}, {g.ToString("F3", Vector3.Fmt0)}, {b.ToString("F3", Vector3.Fmt0)}, {a.ToString("F3", Vector3.Fmt0)})";
    }

    [Serializable]
    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        static byte B(float f) => (byte)MathF.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class ColorUtility
    {
        static string Hex(float f) => ((byte)MathF.Round(Mathf.Clamp01(f) * 255f)).ToString("X2");
        public static string ToHtmlStringRGB(Color c) => Hex(c.r) + Hex(c.g) + Hex(c.b);
        public static string ToHtmlStringRGBA(Color c) => ToHtmlStringRGB(c) + Hex(c.a);

        /// <summary>Accepts #RGB, #RGBA, #RRGGBB, #RRGGBBAA and Unity's colour names.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string s = htmlString.Trim();
            if (s[0] != '#')
            {
                switch (s.ToLowerInvariant())
                {
                    case "red": color = Color.red; return true;
                    case "cyan": color = Color.cyan; return true;
                    case "blue": color = Color.blue; return true;
                    case "darkblue": color = new Color(0f, 0f, 160 / 255f); return true;
                    case "lightblue": color = new Color(173 / 255f, 216 / 255f, 230 / 255f); return true;
                    case "purple": color = new Color(128 / 255f, 0f, 128 / 255f); return true;
                    case "yellow": color = new Color(1f, 1f, 0f); return true;
                    case "lime": color = Color.green; return true;
                    case "fuchsia": case "magenta": color = Color.magenta; return true;
                    case "white": color = Color.white; return true;
                    case "silver": color = new Color(192 / 255f, 192 / 255f, 192 / 255f); return true;
                    case "grey": case "gray": color = new Color(128 / 255f, 128 / 255f, 128 / 255f); return true;
                    case "black": color = Color.black; return true;
                    case "orange": color = new Color(1f, 165 / 255f, 0f); return true;
                    case "brown": color = new Color(165 / 255f, 42 / 255f, 42 / 255f); return true;
                    case "maroon": color = new Color(128 / 255f, 0f, 0f); return true;
                    case "green": color = new Color(0f, 128 / 255f, 0f); return true;
                    case "olive": color = new Color(128 / 255f, 128 / 255f, 0f); return true;
                    case "navy": color = new Color(0f, 0f, 128 / 255f); return true;
                    case "teal": color = new Color(0f, 128 / 255f, 128 / 255f); return true;
                    case "aqua": color = Color.cyan; return true;
                    default: return false;
                }
            }
            string h = s.Substring(1);
            if (h.Length == 3 || h.Length == 4)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char ch in h) sb.Append(ch).Append(ch);
                h = sb.ToString();
            }
            if (h.Length != 6 && h.Length != 8) return false;
            if (!uint.TryParse(h, System.Globalization.NumberStyles.HexNumber, null, out uint v)) return false;
            if (h.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}
