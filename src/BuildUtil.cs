/*
 * Turns a raw position into a build position by rounding it to whole units, then shifting by -0.49
 * on each axis whose footprint side has even length.
 */
using UnityEngine;
using Zenject;
using JetBrains.Annotations;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class BuildUtil
{
    public Vector3 ToActualPosition(Vector3 pos, Quaternion rotation, [CanBeNull] ObjectType _type)
    {
        return pos.Round() + EvenOffset(_type);
    }

    public Vector3 EvenOffset([CanBeNull] ObjectType _type)
    {
        if (_type == null)
        {
            return Vector3.zero;
        }

        // A SizeWidth of 0 means a square footprint: Size 2 with width 0 gives (-0.49, 0, -0.49),
        // and Size 3 with width 2 gives (0, 0, -0.49).
        int length = _type.baseInfo.Size;
        int width = _type.baseInfo.SizeWidth != 0 ? _type.baseInfo.SizeWidth : _type.baseInfo.Size;
        return new Vector3((length % 2 == 0) ? (-0.49f) : 0f, 0f, (width % 2 == 0) ? (-0.49f) : 0f);
    }
}
