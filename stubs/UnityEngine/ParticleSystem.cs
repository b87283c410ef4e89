// Stand-in for Unity's ParticleSystem: the modules keep the values set through them; no particles are made or drawn.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] internal MinMaxCurve m_StartSpeed = 5f, m_StartLifetime = 5f, m_RateOverTime = 10f;
        [SerializeField] internal MinMaxGradient m_StartColor;
        [SerializeField] internal Vector3 m_ShapeScale = Vector3.one;

        public MainModule main => new MainModule { ps = this };
        public EmissionModule emission => new EmissionModule { ps = this };
        public ShapeModule shape => new ShapeModule { ps = this };
        public void Play() { }
        public void Stop() { }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }

        /// <summary>
        /// Only a constant is kept. Unity's MinMaxCurve also holds a mode, curves and min/max
        /// constants.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>
        /// Unlike Unity, this stub has no implicit conversion from Color, so a Color must be
        /// wrapped in a MinMaxGradient.
        /// </summary>
        public struct MinMaxGradient
        {
            public Color colorMin;
            public Color colorMax;
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }
        }

        public struct MainModule
        {
            internal ParticleSystem ps;
            public MinMaxCurve startSpeed { get => ps.m_StartSpeed; set => ps.m_StartSpeed = value; }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem ps;
            public MinMaxCurve rateOverTime { get => ps.m_RateOverTime; set => ps.m_RateOverTime = value; }
        }

        public struct ShapeModule
        {
            internal ParticleSystem ps;
            public Vector3 scale { get => ps.m_ShapeScale; set => ps.m_ShapeScale = value; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer { }
}
