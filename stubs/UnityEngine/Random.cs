// Stand-in for Unity's UnityEngine.Random (the engine is not rebuilt here): a seedable xorshift128 generator.
namespace UnityEngine
{
    public sealed class Random
    {
        [System.Serializable]
        public struct State { internal uint s0, s1, s2, s3; }

        static State s_State;
        static Random() => InitState(System.Environment.TickCount);

        public static State state { get => s_State; set => s_State = value; }
        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            s_State.s0 = s;
            s_State.s1 = s = s * 1812433253u + 1u;
            s_State.s2 = s = s * 1812433253u + 1u;
            s_State.s3 = s * 1812433253u + 1u;
        }
        static uint Next()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1; s_State.s1 = s_State.s2; s_State.s2 = s_State.s3;
            return s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
        }

        /// <summary>0..1 inclusive.</summary>
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive > maxExclusive) return maxExclusive + 1 + (int)(Next() % (uint)(minInclusive - maxExclusive));
            return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
        }
        public static Vector2 insideUnitCircle
        {
            get { var a = Range(0f, Mathf.PI * 2f); var r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); }
        }
        public static Vector3 onUnitSphere
        {
            get { var z = Range(-1f, 1f); var a = Range(0f, Mathf.PI * 2f); var r = Mathf.Sqrt(1f - z * z); return new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z); }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
    }
}
