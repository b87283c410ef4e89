/*
 * Implements putting down a carried item on a tile, optionally at an exact position that must lie
 * within that tile. Init decides whether the tile must be claimed exclusively, which it does only
 * for tiles that do not support stacking. RequestResources claims that tile and the item. Reserve
 * and Finish each adjust the tile's reservation count once, guarded by the tileReserved and
 * tileUnreserved flags. Execution tells the actor's carry component to drop and takes one frame.
 * On finish, logistics-driven items close their logistics segment, and on a later frame an
 * automatic workshop on the tile is asked to reserve the item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    /// <summary>
    /// Throws the target away.
    /// </summary>
    [Serializable]
    public class Drop : AbstractAction, ISerializationCallbackReceiver
    {

        [NotNull]
        public Tile tileToDropOn;
        /// <summary>
        /// When set, this point is passed to CarryCC.Drop. Init rejects a point whose tile differs
        /// from tileToDropOn.
        /// </summary>
        public Vector3? exactPosition;
        public GameObject item;
        public bool fromLogisticsSystem = false;
        public bool reserveTargetTile = false;
        /// <summary>
        /// These two flags let Reserve and Finish be called repeatedly while still changing
        /// reservationCount by at most one in each direction.
        /// </summary>
        public bool tileReserved = false;
        public bool tileUnreserved = false;

        /// <summary>
        /// The item's given name, captured at Init and used only in the error logged when the item
        /// is null at execution.
        /// </summary>
        private string initname;

        [UnityEngine.SerializeField]
        Vector3 _tile;

        [Inject, NotNull]
        SignalBus signalBus;
        [Inject, NotNull]
        LogisticsJobManager logisticsJobManager;
        [Inject, NotNull]
        NextFrameManager nextFrameManager;

        [UnityEngine.SerializeField]
        private string _item;
        public override string Animation => "Idle";

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            signalBus = injectionFastPath.signalBus;
            nextFrameManager = injectionFastPath.nextFrameManager;
            if (injectionFastPath.logisticsJobManager == null) throw new System.NullReferenceException("injectionFastPath.logisticsJobManager");
            logisticsJobManager = injectionFastPath.logisticsJobManager;
        }

        [NotNull]
        public Drop Init([NotNull] Tile _tileToDropOn, [NotNull] GameObject __item, Vector3? _exactPosition = null, bool _fromLogisticsSystem = false)
        {
            if (_tileToDropOn == null)
                throw new System.ArgumentNullException("_tileToDropOn");
            if (__item == null) throw new System.ArgumentNullException("__item");
			tileToDropOn = _tileToDropOn;
            exactPosition = _exactPosition;
            fromLogisticsSystem = _fromLogisticsSystem;
            item = __item;

            if (item.HasMeta())
            {
                initname = item.Meta().givenname;
            }

            if (exactPosition != null)
            {
                Tile thetile = TileManager.Get(exactPosition.Value);
                if (thetile != tileToDropOn)
                {
                    throw new System.Exception(string.Format("Tile {0} {1} != {2}", exactPosition, thetile, tileToDropOn));
                }
            }
            // Stackable tiles can take several items at once, so only non-stacking tiles are
            // claimed as a resource.
            reserveTargetTile = (tileToDropOn != null && !tileToDropOn.SupportsStacking);
            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            if (reserveTargetTile) Resources.Add(tileToDropOn);
            if (item != null)
            {
                Resources.Add(item);
            }
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            if (actor == null || object.ReferenceEquals(actor, null)) { yield break; }
            CarryCC carryCc = actor.GetComponent<CarryCC>();
            if (carryCc == null) throw new System.ArgumentNullException(nameof(carryCc));

            if (item != null)
            {
                // A mismatch is only logged. The carry component's Drop is still called, and it is
                // not told which item to drop.
                if (carryCc.carrying != item)
                {
                    Debug.LogWarning(string.Format("{0} carrying {1} but asked to drop {2}. Task: [{3}]", actor.name, carryCc.carrying, item, actor.workSystem.task), actor.gameObject);
                }

                carryCc.Drop(tileToDropOn, exactPosition);
            }
            else
            {
                Debug.LogException(new System.Exception(string.Format("Drop: Item == null {0} for {1}", initname, actor.workSystem.task)));
            }

            yield return null;
        }

        public override void Reserve()
        {
            base.Reserve();
            if (!tileReserved)
            {
                tileToDropOn.reservationCount += 1;
                // Records the type about to arrive on the tile, or null when the item is already
                // gone.
                tileToDropOn.incomingObjectType = item != null ? item.GetObjectType() : null;
                tileReserved = true;
            }
        }

        public override void Finish()
        {
            base.Finish();
            // Only logistics-driven drops close a logistics segment, keyed by the item.
            if (fromLogisticsSystem)
            {
                if (item != null)
                {
                    logisticsJobManager.FinalizeSegment(item);
                }
            }

            if (!tileUnreserved)
            {
                tileToDropOn.reservationCount -= 1;
                tileUnreserved = true;
            }
            // Deferred through nextFrameManager. The workshop and item are checked when the
            // callback runs, not now, since either may change by then.
            nextFrameManager.Register(() =>
            {
                if (tileToDropOn.automaticWorkshop != null && item != null)
                {
                    tileToDropOn.automaticWorkshop.ReserveSafe(item);
                }
            });
        }

        public void OnBeforeSerialize()
        {
            _tile = tileToDropOn;
            SerializationUtil.GameObjectToString(item, ref _item);
        }

        public override void OnDelayedDeserialize()
        {
            tileToDropOn = TileManager.GetNotNull(_tile);
            SerializationUtil.StringToGameObject(_item, ref item);
        }
    }
}
