/*
 * Crane job that moves one GameObject to a target tile. On construction it releases any
 * reservations that the crane's parent behaviour already holds on the item, then reserves the item
 * and the tile for itself. At the first OnFinish the crane loads the item. At the second, the
 * callback runs, reservations are freed if UnreserveOnEnd is set, the crane drops off at the
 * target and the item reference is cleared. A job loaded from a save always ends cancelled, so
 * OnFinish no longer moves it.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Depot
{
    [Serializable]
    public sealed class DepotCraneTransportJob : AbstractCraneJob
    {
        [NonSerialized] public GameObject itemToTransport;
        /// <summary>
        /// The GameObject field is excluded from serialization, so the item is stored here as a
        /// string and converted by SerializationUtil in both directions.
        /// </summary>
        [SerializeField] public string _itemToTransport;
        /// <summary>
        /// When this is false, OnEnd leaves the item and tile reserved after the drop-off.
        /// </summary>
        public bool UnreserveOnEnd = true;

        public DepotCraneTransportJob([NotNull] DepotCrane crane, [NotNull] GameObject itemToTransport,
            [NotNull] Tile targetTile,
            Vector3? targetPosition = null, [CanBeNull] Action OnFinish = null, float targetRotation = -1,
            float targetHeightAddition = 0, float startbias = 0
            , float endbias = 0)
            : base(crane, targetTile, targetPosition, OnFinish, targetRotation, targetHeightAddition, startbias, endbias)
        {
            this.itemToTransport = itemToTransport;
            // If the crane's parent behaviour holds the item's reservation, it releases both the
            // target tile and the item, so this job can take them over below.
            if (crane.parentBehaviour != null && crane.parentBehaviour == this.itemToTransport.ReservedBy() as MonoBehaviour) // item is reserved by same crane
            {
                crane.parentBehaviour.Free(this.targetTile);
                crane.parentBehaviour.Free(this.itemToTransport);
            }
            if (crane.parentBehaviour != null && this.itemToTransport.ReservedBy() as MonoBehaviour == crane.parentBehaviour) // item is reserved by same crane
            {
                crane.parentBehaviour.Free(this.itemToTransport);
            }
            // Handles the case where the reserver is the parent's GameObject rather than the
            // behaviour component.
            if (crane.parentBehaviour != null && this.itemToTransport.ReservedBy() as GameObject == crane.parentBehaviour.gameObject) // item is reserved by same crane
            {
                crane.parentBehaviour.Free(this.itemToTransport);
            }
            // From here on the job is the reserver of the item and the tile; OnEnd frees both when
            // UnreserveOnEnd is true.
            this.Reserve(this.itemToTransport);
            this.ReserveSafe(this.targetTile);
        }



        protected override void OnEnd()
        {
            // The callback runs before the reservations are freed and before DropOff.
            base.OnEnd();
            if (UnreserveOnEnd)
            {
                this.Free(itemToTransport, targetTile);
            }
            crane.DropOff(targetTile, targetPosition);
            itemToTransport = null;
        }

        protected override void OnBegin()
        {
            // itemToTransport can be null after a save is loaded, and then nothing is loaded onto
            // the crane.
            if (itemToTransport != null)
            {
                crane.Load(itemToTransport);
            }
        }

        public override Vector3 GetTarget()
        {
            // During the pickup phase the target follows the item's current position; after that
            // it is the target tile's position.
            return craneState == CraneState.MOVETOPICKUP ? itemToTransport.SafePosition() : (Vector3) targetTile;
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            SerializationUtil.GameObjectToString(itemToTransport, ref _itemToTransport);
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // The item is restored from its saved string only in MOVETOTARGET, the phase after
            // OnBegin has loaded it onto the crane.
            if (craneState == CraneState.MOVETOTARGET)
            {
                try
                {
                    SerializationUtil.StringToGameObject(_itemToTransport, ref itemToTransport);
                }
                catch (Exception e)
                {
                    // A failed restore is logged instead of thrown, so loading carries on and
                    // itemToTransport keeps its previous value.
                    Debug.LogException(new Exception("Error deserializing " + _itemToTransport, e));
                }
            }

            // Every deserialized job ends CANCELLED, so later OnFinish calls return at once and
            // OnEnd never runs.
            craneState = CraneState.CANCELLED;
        }
    }
}
