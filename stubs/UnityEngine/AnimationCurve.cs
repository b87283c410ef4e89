// Stand-in for Unity's UnityEngine.AnimationCurve, Keyframe and Gradient (the engine is not rebuilt here): evaluated for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { m_Curve.AddRange(keys); m_Curve.Sort((a, b) => a.time.CompareTo(b.time)); }
        public Keyframe[] keys { get => m_Curve.ToArray(); set { m_Curve = new List<Keyframe>(value); m_Curve.Sort((a, b) => a.time.CompareTo(b.time)); } }
        public int length => m_Curve.Count;
        public Keyframe this[int index] => m_Curve[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float s = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Curve.Count && m_Curve[i].time < key.time) i++;
            if (i < m_Curve.Count && m_Curve[i].time == key.time) return -1;
            m_Curve.Insert(i, key);
            return i;
        }
        /// <summary>Adds a key with smooth tangents (central slope; flat at the ends), as Unity does for AddKey(time, value).</summary>
        public int AddKey(float time, float value)
        {
            int i = AddKey(new Keyframe(time, value));
            for (int k = Math.Max(0, i - 1); i >= 0 && k <= Math.Min(m_Curve.Count - 1, i + 1); k++)
            {
                var key = m_Curve[k];
                float s = k == 0 || k == m_Curve.Count - 1 ? 0f : (m_Curve[k + 1].value - m_Curve[k - 1].value) / (m_Curve[k + 1].time - m_Curve[k - 1].time);
                key.inTangent = key.outTangent = s;
                m_Curve[k] = key;
            }
            return i;
        }
        public void RemoveKey(int index) => m_Curve.RemoveAt(index);

        /// <summary>Cubic Hermite between the keys around <paramref name="time"/>; clamped outside them.</summary>
        public float Evaluate(float time)
        {
            if (m_Curve.Count == 0) return 0f;
            // Times before the first key or after the last always give that key's value. Unity's
            // curve behaves this way only under its default wrap mode and also honours preWrapMode
            // and postWrapMode, which this stub does not have.
            if (time <= m_Curve[0].time) return m_Curve[0].value;
            var last = m_Curve[m_Curve.Count - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_Curve[i].time < time) i++;
            Keyframe a = m_Curve[i - 1], b = m_Curve[i];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            // An infinite tangent yields infinity or NaN here. Unity treats an infinite tangent as
            // a step and returns the earlier key's value up to the next key.
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }
    }

    [Serializable] public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    [Serializable] public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        /// <summary>Linear blend between the colour keys and between the alpha keys around <paramref name="time"/>.</summary>
        public Color Evaluate(float time)
        {
            var c = Blend(colorKeys, k => k.time, k => k.color, time, Color.white);
            c.a = Blend(alphaKeys, k => k.time, k => new Color(0, 0, 0, k.alpha), time, Color.white).a;
            return c;
        }
        static Color Blend<K>(K[] keys, Func<K, float> t, Func<K, Color> v, float time, Color none)
        {
            if (keys == null || keys.Length == 0) return none;
            if (time <= t(keys[0])) return v(keys[0]);
            for (int i = 1; i < keys.Length; i++)
                if (time <= t(keys[i])) return Color.Lerp(v(keys[i - 1]), v(keys[i]), (time - t(keys[i - 1])) / (t(keys[i]) - t(keys[i - 1])));
            return v(keys[keys.Length - 1]);
        }
    }
}
