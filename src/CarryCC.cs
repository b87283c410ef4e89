/*
 * Lets an object hold one other object. Picking up notifies the item's tile, then places the item
 * at the holder's carry position and rotation. Dropping hands the item to a tile and clears the
 * reference. The carried object is saved as a string, and after load it is picked up again in a
 * delayed callback and made visible.
 */
using System;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;
using Zenject;

[Serializable]
public class CarryCC : MonoBehaviour, ISerializationCallbackReceiver, ISerializeComponent, IDynamicRepo
{
    public GameObject carrying;
    [SerializeField]
    string _carrying;

    public void Pickup(GameObject itemToCarry)
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        if (this.gameObject == null)
        {
            throw new NullReferenceException(nameof(this.gameObject));
        }

        if (itemToCarry == null)
        {
            throw new NullReferenceException(nameof(itemToCarry));
        }

        // Must come before the local transform is set, as the comment below requires the parent
        // first; an item without a tile skips this notification.
        TileManager.Get(in itemToCarry)?.ProcessPickup(itemToCarry, this.gameObject);
        // Overwrites any object already being carried.
        this.carrying = itemToCarry;

        var carryingTransform = this.carrying.transform;
        if (carryingTransform == null)
        {
            throw new ArgumentNullException(nameof(carryingTransform));
        }

        var actorInfo = this.gameObject.GetObjectType().actorInfo;
        if (actorInfo == null)
        {
            throw new ArgumentNullException(nameof(actorInfo));
        }

        // 'position in parent' depends on parent, so set parent before this:
        carryingTransform.localPosition = actorInfo.CarryPosition;
        carryingTransform.localRotation = Quaternion.Euler(actorInfo.CarryRotation);
    }

    public void Drop([NotNull] Tile tile, Vector3? exactPosition = null)
    {
        // With nothing carried this returns at once, even if the tile is null.
        if (this.carrying == null)
        {
            return;
        }

        if (tile == null)
        {
            throw new NullReferenceException(nameof(tile));
        }

        tile.ProcessDrop(in this.carrying, in exactPosition);

        this.carrying = null;
    }

    public void OnBeforeSerialize()
    {
        SerializationUtil.GameObjectToString(this.carrying, ref this._carrying);
    }

    public void OnAfterDeserialize()
    {
        _ = this.Inject();
        DelayedDeserializationBehaviour.Schedule(this.OnDelayedDeserialize);
    }

    void OnDelayedDeserialize()
    {
        if (!string.IsNullOrEmpty(this._carrying))
        {
            GameObject carrying = null; // https://forum.unity3d.com/threads/serializing-monobehaviours.18045/#post-1377112
            // A string that no longer resolves leaves carrying null, and nothing is picked up.
            SerializationUtil.StringToGameObject(this._carrying, ref carrying);
            if (carrying != null)
            {
                this.Pickup(carrying);
                VisibilityUpdater.MakeVisible(carrying);
            }
        }
    }
}
