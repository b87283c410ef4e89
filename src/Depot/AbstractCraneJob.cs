/*
 * Two-step crane job where each OnFinish call moves it one state forward. In MOVETOPICKUP it runs
 * OnBegin, switches the height bias to endbias, sends the crane to targetPosition and enters
 * MOVETOTARGET. In MOVETOTARGET it runs OnEnd, which invokes the optional callback, and enters
 * FINISHED. A cancelled job ignores OnFinish, and a finished one throws. For Unity serialization,
 * the target tile is saved as a Vector3 and looked up again after loading.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Depot
{
    [Serializable]
    public abstract class AbstractCraneJob : ISerializationCallbackReceiver
    {
        [Serializable]
        public enum CraneState
        {
            MOVETOPICKUP,
            MOVETOTARGET,
            FINISHED,
            CANCELLED
        }


        public CraneState craneState = CraneState.MOVETOPICKUP;

        [NotNull] public DepotCrane crane;

        [NotNull] public Tile targetTile;

        public Vector3 targetPosition;

        public float targetRotation;

        [CanBeNull] private Action DoOnFinish;

        public float endbias;

        public float currentbias;

        [SerializeField] private Vector3 _targettile;

        protected AbstractCraneJob([NotNull] DepotCrane crane, [NotNull] Tile targetTile,
            Vector3? targetPosition = null,
            [CanBeNull] Action DoOnFinish = null, float targetRotation = -1, float targetHeightAddition = 0,
            float startbias = 0, float endbias = 0)
        {
            this.DoOnFinish = DoOnFinish;
            this.crane = crane ?? throw new ArgumentNullException(nameof(crane));
            this.targetTile = targetTile ?? throw new ArgumentNullException(nameof(targetTile));
            // Without an explicit position, the target is the tile's ground position raised by
            // targetHeightAddition; an addition of 1.5 gives GroundPosition() + (0, 1.5, 0).
            this.targetPosition = targetPosition ??
                                  targetTile.GroundPosition()+targetHeightAddition*Vector3.up;
            this.endbias = endbias;
            this.targetRotation = targetRotation;
            this.currentbias = startbias;
            this.Inject();
        }


        public bool IsFinished()
        {
            return craneState == CraneState.FINISHED;
        }

        public float GetHeightBias()
        {
            return currentbias;
        }

        public void OnFinish()
        {
            if (craneState == CraneState.CANCELLED)
            {
                return;
            }

            if (craneState == CraneState.MOVETOPICKUP)
            {
                OnBegin();
                // This is where GetHeightBias changes: with startbias 0.5 and endbias 2 it reports
                // 0.5 on the way to the pickup and 2 from the first OnFinish on.
                currentbias = endbias;

                crane.MoveToTarget(targetPosition, targetRotation);
                craneState = CraneState.MOVETOTARGET;
            }
            else if (craneState == CraneState.MOVETOTARGET)
            {
                OnEnd();
                craneState = CraneState.FINISHED;
            }
            else
            {
                // Only the FINISHED state reaches this branch, so a third OnFinish call throws.
                throw new Exception("Finishing twice");
            }
        }

        protected virtual void OnBegin()
        {
        }

        protected virtual void OnEnd()
        {
            DoOnFinish?.Invoke();
        }

        public virtual Vector3 GetTarget()
        {
            return targetPosition;
        }

        public virtual void OnBeforeSerialize()
        {
            // The tile is kept in its Vector3 form in _targettile, which is the field marked for
            // serialization.
            _targettile = (Vector3) targetTile;
        }

        public virtual void OnAfterDeserialize()
        {
            // A zero vector counts as no saved tile, and targetTile is left unchanged.
            if (_targettile != Vector3.zero)
            {
                targetTile = TileManager.GetNotNull(_targettile);
            }
        }
    }
}
