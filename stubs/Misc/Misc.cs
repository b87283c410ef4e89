// Stand-in for the small scene assets EntroPi CloudShadows, VolumetricFogAndMist's VolumetricFog and Unity's
// User Reporting sample (global UserReportingScript): they keep the values given; nothing is drawn or sent.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace EntroPi
{
    public class CloudShadows : MonoBehaviour
    {
        public float CoverageModifier { get; set; }
        public float SpeedMultiplier { get; set; } = 1;
        public void SetEnabled(bool enabled) => this.enabled = enabled;
    }
}

namespace VolumetricFogAndMist
{
    public class VolumetricFog : MonoBehaviour
    {
        /// <summary>The cleared spots since the last reset: world position, radius, fog alpha.</summary>
        internal readonly List<(Vector3 position, float radius, float alpha)> fogOfWar = new List<(Vector3, float, float)>();
        public void ResetFogOfWar() => fogOfWar.Clear();
        public void SetFogOfWarAlpha(Vector3 worldPosition, float radius, float fogNewAlpha) => fogOfWar.Add((worldPosition, radius, fogNewAlpha));
    }
}

public class UserReportingScript : MonoBehaviour
{
    public UnityEvent UserReportSubmitting = new UnityEvent();
    /// <summary>The report form is not shown here and no report is sent.</summary>
    public void CreateUserReport() => Debug.Log("User report form (not shown here).");
}
