/*
 * Runs the inserter arm as a state machine over Mode. Idle looks for an item, Pickup swings to the
 * pickup side at +AngleExtentPickup, and TransportToCenter parks a held item at angle 0.
 * IdleWithItemAtCenter waits for the output to accept it, and TransportToDropoff swings to
 * -AngleExtentDrop and releases it. Each move is one InterpolatedFloatCurve for the arm angle and
 * one for the item's yaw; Update steps them once per frame, and OnTargetReached picks the next job
 * when the angle curve finishes. Curves and item references are saved as strings, and the item
 * references are resolved later through delayed deserialization.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class InserterProcess : ISerializationCallbackReceiver
{
    /// <summary>
    /// String forms of the two item references and the two curves, filled in OnBeforeSerialize.
    /// </summary>
    [SerializeField]
    private string _toPickUp;
    
    [SerializeField]
    private string _transporting;

    [SerializeField]
    private string _angleCurve;
    
    [SerializeField]
    private string _rotationCurve;
    
    /// <summary>
    /// Null until the first job is queued; until then Update only runs the idle pickup check.
    /// </summary>
    [NonSerialized]
    private InterpolatedFloatCurve angleCurve;
    
    [NonSerialized]
    private InterpolatedFloatCurve rotationCurve;

    /// <summary>
    /// toPickUp is the item reserved for the current job; transporting is the item actually held,
    /// set by InserterCC.PickUp.
    /// </summary>
    public GameObject toPickUp;
    public GameObject transporting;
    
    public enum Mode
    {
        Idle, Pickup, TransportToCenter, IdleWithItemAtCenter, TransportToDropoff
    }

    public Mode mode;

    /// <summary>
    /// Last angle written by InserterCC.UpdateAngle; new curves start from it, so a job can begin
    /// mid-swing.
    /// </summary>
    public float currentAngle;

    public void OnBeforeSerialize()
    {
        _angleCurve = JsonUtility.ToJson(angleCurve);
        _rotationCurve = JsonUtility.ToJson(rotationCurve);
        SerializationUtil.GameObjectToString(toPickUp, ref _toPickUp);
        SerializationUtil.GameObjectToString(transporting, ref _transporting);
    }

    public void OnAfterDeserialize() {
        // The curves are restored at once, but game object references wait for
        // OnDelayedDeserialize.
        angleCurve = JsonUtility.FromJson<InterpolatedFloatCurve>(_angleCurve);
        rotationCurve = JsonUtility.FromJson<InterpolatedFloatCurve>(_rotationCurve);

        DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);
    }

    public void OnDelayedDeserialize()
    {
        SerializationUtil.StringToGameObject(_toPickUp, ref toPickUp);
        SerializationUtil.StringToGameObject(_transporting, ref transporting);
        
        if (toPickUp != null)
        {
            // Reserves the pending item again after loading.
            this.ReserveSafe(toPickUp);
        }

    }

    public static bool WaitingForConveyorGood([CanBeNull] InserterCC inserter) {
        // True only for an existing inserter whose arm is in Idle.
        return inserter != null && inserter.process.mode == Mode.Idle;
    }

    public void Update([NotNull] InserterCC inserter) {
        if (mode == Mode.Idle) {
            QueuePickupJobIfPossible(inserter);
            // If no pickup was queued, the arm instead reserves the next item from the input belt.
            if (inserter.inputConveyorBelt != null && mode == Mode.Idle) {
                inserter.inputConveyorBelt.ReserveNextPickup(inserter);
            }
        }

        if (angleCurve != null) {
            angleCurve.MoveOneFrameForward();
            var angle = angleCurve.GetCurrent();
                
            inserter.UpdateAngle(angle);

            // OnTargetReached may replace angleCurve with a new job, so the checks after it read
            // the field again.
            if (angleCurve != null && angleCurve.Finished()) {
                OnTargetReached(inserter);
            }

            if (transporting != null && angleCurve != null && inserter != null) {
                float angleExtent = angle < 0 ? inserter.type.AngleExtentPickup : inserter.type.AngleExtentDrop;
                
                // change between 0.35 and 0.1 relative to how close we are to the center
                var itemHeight = inserter.type.Part2Offset * (0.35f - 0.25f*Mathf.Pow(Mathf.Abs(angle / angleExtent), 1.5f));
                
                var transportingTransform = transporting.transform;
                if (transportingTransform == null) {
                    throw new ArgumentNullException(nameof(transportingTransform));
                }
                var gameObjectTransform = inserter.transform;
                if (gameObjectTransform == null) {
                    throw new ArgumentNullException(nameof(gameObjectTransform));
                }
                // The item sits angle/extent units along the inserter's rotated back axis: at
                // ratio 1 it is one unit behind, at 0 over the center. Height follows the formula
                // above; ratio 0.5 gives 0.35 - 0.25 × 0.354 ≈ 0.26 times Part2Offset.
                var angleOverExtent = angle / angleExtent;
                transportingTransform.position = gameObjectTransform.position + gameObjectTransform.rotation * (angleOverExtent * Vector3.back) + Vector3.up * itemHeight;

                // The yaw curve advances only on frames when an item is carried.
                if (rotationCurve != null) {
                    rotationCurve.MoveOneFrameForward();
                    transportingTransform.rotation = Quaternion.Euler(0, rotationCurve.GetCurrent(), 0);
                }
            }
        }
    }

    private bool QueuePickupJobIfPossible([NotNull] InserterCC inserter) {
        this.toPickUp = inserter.GoodToPickup();
        if (this.toPickUp != null) {
            // A conveyor-only reservation is released so that this process can reserve the item
            // itself.
            if (this.toPickUp.ReservedBy<GameObject>() == ReservedResources.OnlyForConveyorsAndInserters) {
                ReservedResources.OnlyForConveyorsAndInserters.Free(this.toPickUp);
            }

            // An unavailable item is only logged; the reservation and the job still go ahead.
            if (!this.toPickUp.Available()) {
                Debug.LogException(new Exception(string.Format("Trying to pickup good that is not available: {0}.", this.toPickUp)));
            }

            this.Reserve(this.toPickUp);

            var pickupTile = this.toPickUp.GetTile();
            if (pickupTile != null) {
                // The item is added to the hold set of every conveyor belt on its tile.
                foreach (var conv in pickupTile.stuffOnTile.Where(s => s != null).Select(s => s.GetComponent<ConveyorBeltCC>()).Where(e => e != null)) {
                    if (conv != null) {
                        conv.hold.SafeAdd(this.toPickUp);
                    }
                }
            }

            this.mode = Mode.Pickup;
            // A swing from the drop side (negative angle) takes the full duration; one from the
            // center or the pickup side takes half. The item's yaw blends toward the target yaw
            // over the same time.
            this.angleCurve = new InterpolatedFloatCurve(this.currentAngle, inserter.type.AngleExtentPickup,
                                                         this.currentAngle < 0
                                                                 ? inserter.type.TransportDurationFull
                                                                 : inserter.type.TransportDurationHalf);

            this.rotationCurve = new InterpolatedFloatCurve(this.toPickUp != null ? this.toPickUp.transform.rotation.eulerAngles.y : 0,
                                                            this.GetTargetTileRotation(inserter),
                                                            this.currentAngle < 0
                                                                    ? inserter.type.TransportDurationFull
                                                                    : inserter.type.TransportDurationHalf);

            // The queued pickup takes the place of the belt reservation made in Update, so that
            // reservation is released.
            if (inserter.inputConveyorBelt != null) {
                inserter.inputConveyorBelt.UnreserveNextPickup();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Yaw the item should have on release: the output belt's if there is one, else the item's own,
    /// else 0.
    /// </summary>
    private float GetTargetTileRotation([NotNull] InserterCC inserter) {
        if (inserter.OutputTile.belt != null) {
            return inserter.OutputTile.belt.transform.rotation.eulerAngles.y;
        }

        if (this.toPickUp != null) {
            return this.toPickUp.transform.rotation.eulerAngles.y;
        }

        return 0;
    }


    private void OnTargetReached([NotNull] InserterCC inserter) {
        // When the building is disabled, no new job is queued and the mode stays as it is.
        if (!inserter.buildingActive) {
            return;
        }
        switch (this.mode) {
                case Mode.Pickup:
                    if (this.toPickUp == null) {
                        QueueGotoCenterJob(inserter, Mode.Idle);
                        return;
                    }
                    
                    if (!this.toPickUp.HasMeta())
                    {
                        Debug.LogException(new Exception($"no meta for {this.toPickUp}"));
                        return;
                    }
                    var objectType = this.toPickUp.GetObjectType();
                    inserter.PickUp(this.toPickUp);
                
                    // If the output accepts right away, the arm swings straight from pickup to
                    // drop in one full-length move; otherwise it parks the item at the center.
                    if (inserter.CanDropOff(objectType, this.toPickUp)) {
                        QueueCompleteJob(inserter);
                        return;
                    }

                    if (this.toPickUp != null) {
                        QueueGotoCenterJob(inserter, Mode.TransportToCenter);
                        return;
                    }

                    break;
                case Mode.TransportToCenter:
                    mode = Mode.IdleWithItemAtCenter;
                    return;
                case Mode.IdleWithItemAtCenter:
                    // Waits at the center, checking CanDropOff, and queues the half swing to the
                    // drop side once it passes.
                    if (this.toPickUp == null) {
                        Debug.LogException(new Exception($"Item disappeared while being inserted at {this}"));
                        this.mode = Mode.Idle;
                        return;
                    }
                    
                    if (!this.toPickUp.HasMeta())
                    {
                        Debug.LogException(new Exception($"no meta for {this.toPickUp}"));
                        return;
                    }

                    var objType = this.toPickUp.GetObjectType();
                    if (inserter.CanDropOff(objType, this.toPickUp)) {
                        QueueDropOffJob(inserter);
                    }

                    return;
                case Mode.TransportToDropoff:
                    if (this.transporting == null) {
                        QueueGotoCenterJob(inserter, Mode.Idle);
                        return;
                    }

                    var transportingTransform = this.transporting.transform;
                    if (transportingTransform == null) {
                        throw new ArgumentNullException(nameof(transportingTransform));
                    }

                    // Moves the item to the output tile, releases the reservation held by this
                    // process, and drops it there; then it chains into the next pickup if one is
                    // available, or else returns the arm to the center.
                    transportingTransform.position = inserter.OutputTile;
                    this.Free(this.transporting, inserter.OutputTile);
                    inserter.OutputTile.ProcessDrop(this.transporting, null, true, false);
                    this.transporting = null;

                    if (!QueuePickupJobIfPossible(inserter)) {
                        QueueGotoCenterJob(inserter, Mode.Idle);
                    }
                    
                    break;
                default:
                    return;
            }
    }

    /// <summary>
    /// Half-length swing from the center (0) to -AngleExtentDrop, reserving the output tile for the
    /// drop.
    /// </summary>
    private void QueueDropOffJob(InserterCC inserter) {
        this.Reserve(inserter.OutputTile);
        this.mode = Mode.TransportToDropoff;
        angleCurve = new InterpolatedFloatCurve(0, -inserter.type.AngleExtentDrop, inserter.type.TransportDurationHalf);
        this.rotationCurve = new InterpolatedFloatCurve(this.transporting != null ? this.transporting.transform.rotation.eulerAngles.y : 0,
                                                        this.GetTargetTileRotation(inserter), inserter.type.TransportDurationHalf);
    }

    /// <summary>
    /// Full-length swing from +AngleExtentPickup straight to -AngleExtentDrop, with no stop at the
    /// center.
    /// </summary>
    private void QueueCompleteJob(InserterCC inserter) {
        this.Reserve(inserter.OutputTile);
        this.mode = Mode.TransportToDropoff;
        angleCurve = new InterpolatedFloatCurve(inserter.type.AngleExtentPickup, -inserter.type.AngleExtentDrop,
                                                inserter.type.TransportDurationFull);
        rotationCurve = new InterpolatedFloatCurve(this.toPickUp != null ? this.toPickUp.transform.rotation.eulerAngles.y : 0,
                                                   this.GetTargetTileRotation(inserter), inserter.type.TransportDurationFull);

    }

    /// <summary>
    /// Returns the arm to angle 0 over the half duration and turns the carried item's yaw toward 0;
    /// the mode passed in decides what happens on arrival.
    /// </summary>
    private void QueueGotoCenterJob([NotNull] InserterCC inserter, Mode newMode) {
        this.mode = newMode;
        angleCurve = new InterpolatedFloatCurve(currentAngle, 0, inserter.type.TransportDurationHalf);
        this.rotationCurve = new InterpolatedFloatCurve(this.transporting != null ? this.transporting.transform.rotation.eulerAngles.y : 0,
                                                        0, inserter.type.TransportDurationHalf);

    }
    
}
