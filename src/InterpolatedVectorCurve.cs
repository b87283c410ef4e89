/*
 * Vector counterpart of the float curve: Vector3.Lerp blends from and to by the base progress,
 * clamped to 0..1.
 */
using System;
using UnityEngine;

[Serializable]
public class InterpolatedVectorCurve : AbstractInterpolatedCurve<Vector3>
{
    public InterpolatedVectorCurve(Vector3 from, Vector3 to, float totaltime) : base(from, to, totaltime)
    {
    }

    public virtual Vector3 GetCurrent()
    {
        return Vector3.Lerp(from, to, GetProgress());
    }
}
