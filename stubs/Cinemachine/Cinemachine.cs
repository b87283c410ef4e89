// Stand-in for Cinemachine: the virtual camera and its orbital transposer keep the values set on them; no camera is driven.
using UnityEngine;

namespace Cinemachine
{
    public struct AxisState
    {
        public float Value;
        public float m_MaxSpeed;
        public string m_InputAxisName;
        public float m_InputAxisValue;
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }
    public class CinemachineTransposer : CinemachineComponentBase { }
    public class CinemachineOrbitalTransposer : CinemachineTransposer
    {
        public AxisState m_XAxis = new AxisState { m_MaxSpeed = 300, m_InputAxisName = "Mouse X" };
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour { }
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        /// <summary>The pipeline's component of that type: one on this object or a child, or null.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>();
    }
}
