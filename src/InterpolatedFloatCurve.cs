/*
 * Blends from and to linearly by the base curve's progress, which Mathf.Lerp clamps to 0..1.
 */
using System;
using UnityEngine;

[Serializable]
public class InterpolatedFloatCurve : AbstractInterpolatedCurve<float>
{
    public InterpolatedFloatCurve(float from, float to, float totaltime) : base(from, to, totaltime)
    {
    }

    public virtual float GetCurrent()
    {
        return Mathf.Lerp(from, to, GetProgress());
    }
}
