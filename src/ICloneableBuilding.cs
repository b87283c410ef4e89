/*
 * Internal contract for copying building state from another GameObject.
 */
using UnityEngine;

internal interface ICloneableBuilding
{
    void CloneBuildingFrom(GameObject from);
}
