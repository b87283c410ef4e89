using JetBrains.Annotations;
using UnityEngine;

public struct PositionAndRotation
{
    public UnityEngine.Vector3 position;
    public UnityEngine.Vector3 rotation;
    /// <summary>
    /// rotation holds Euler angles in degrees; they are converted to a Quaternion here.
    /// </summary>
    public UnityEngine.Quaternion eulerRotation => Quaternion.Euler(rotation.x, rotation.y, rotation.z);
}
