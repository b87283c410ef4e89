/*
 * Builds and drives the crane of a picker building. The constructor creates frame, crane and hook
 * objects from the PickerInfo prefabs under the parent object. A job loads a good with Load,
 * starts travel with MoveToTarget, and calls Move each frame until arrivedAtTarget is true.
 * DropOff then hands the good to a train wagon on the tile, to a harbour's docked cargo ship, or
 * to the tile itself, and clears the carried good. Destroy removes the three objects and drops any
 * active carried good onto its tile.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DepotCrane {
    [CanBeNull] public MonoBehaviour parentBehaviour;
    [NotNull] private readonly GameObject frameObject;
    [NotNull] private readonly GameObject craneObject;
    [NotNull] private readonly GameObject hookObject;
    [NotNull] public readonly DepotCraneHook hook;
    [NotNull] private readonly PickerInfo type;
    [Inject] [NotNull] private ObjectDestroyer objectDestroyer;
    [Inject] [NotNull] private TagRepo tagRepo;
    [Inject] [NotNull] private ObjectPositionManager positionManager;
    /// <summary>
    /// Derived from the parent's x rotation, it picks which local axis the frame follows in Move.
    /// </summary>
    private readonly bool horizontal;
    public GameObject goodBeingTransported;
    /// <summary>
    /// True before any move has started, as well as after the travel time runs out.
    /// </summary>
    public bool arrivedAtTarget => currentVectorCurve == null || currentVectorCurve.Finished();
    private Vector3 target;
    /// <summary>
    /// Holds the parent's world height; Move places the frame this far below it in local space.
    /// </summary>
    private float heightOffset;
    /// <summary>
    /// Passed to the tile's pickup handling in Load.
    /// </summary>
    public bool arrange;
    private InterpolatedVectorCurve currentVectorCurve;
    private InterpolatedFloatCurve currentRotationCurve;
    [Inject] [NotNull] [ItemNotNull] private System.Collections.Generic.List<TrainWagonCC> trainWagons;
    [Inject] [NotNull] [ItemNotNull] private System.Collections.Generic.List<HarbourCC> harbours;
    [Inject]
    public DepotCrane(
        [NotNull] MonoBehaviour behaviour,
        [NotNull] GameObject parent,
        [NotNull] PickerInfo type,
        [NotNull] ObjectTypeRepo objectTypeRepo,
        [NotNull] ObjectFactory objectFactory
    ) {
        if (parent == null) {
            throw new ArgumentNullException(nameof(parent));
        }

        if (type == null) {
            throw new ArgumentNullException(nameof(type));
        }

        this.type = type;

        parentBehaviour = behaviour;
        int euler = Mathf.RoundToInt(parent.SafeRotation().eulerAngles.x);
        // For example, an x angle of 0 or 180 gives true, while 90 or 270 gives false.
        horizontal = euler % 180 == 0;

        var typeCranePrefab = type.CranePrefab;
        if (typeCranePrefab == null) {
            throw new ArgumentNullException(nameof(typeCranePrefab));
        }

        var craneObjectType = objectTypeRepo.Get(typeCranePrefab);
        craneObject = objectFactory.Create(craneObjectType, parent);
        ExtGameObjectComponents.NN(craneObject.transform, "?").rotation = ExtGameObject.SafeRotation(parent);
        craneObject.SetParent(parent);

        if (parent.transform == null) {
            throw new NullReferenceException("parent.transform");
        }

        heightOffset = parent.transform.position.y;

        var typeFramePrefab = type.FramePrefab;
        if (typeFramePrefab == null) {
            throw new ArgumentNullException(nameof(typeFramePrefab));
        }

        var frameObjectType = objectTypeRepo.Get(typeFramePrefab);
        frameObject = objectFactory.Create(frameObjectType, parent);
        ExtGameObjectComponents.NN(frameObject.transform, "?").rotation = ExtGameObject.SafeRotation(parent);
        frameObject.SetParent(parent);

        var typeHookPrefab = type.HookPrefab;
        if (typeHookPrefab == null) {
            throw new ArgumentNullException(nameof(typeHookPrefab));
        }

        var hookObjectType = objectTypeRepo.Get(typeHookPrefab);
        hookObject = objectFactory.Create(hookObjectType, parent);
        // The hook is parented to the crane rather than to the parent, so it travels with the
        // crane.
        hookObject.SetParent(craneObject);
        ExtGameObjectComponents.NN(hookObject.transform, "?").rotation = ExtGameObject.SafeRotation(parent);

        hook = new DepotCraneHook(hookObject, this, type.HeightSpan, type.CraneHeight, type.CraneHeightMin);
        // The crane's rotation is reset only after the hook is attached and built.
        ExtGameObjectComponents.NN(craneObject.transform, "?").rotation = Quaternion.identity;
    }
    public void Load([NotNull] GameObject item) {
        if (this == null) {
            throw new NullReferenceException("this");
        }

        if (item == null || item.transform == null) {
            Debug.LogException(new Exception("Item is null."));
            return;
        }

        var t = item.transform;
        // An item without a parent is logged and not loaded, and goodBeingTransported stays
        // unchanged.
        if (t.parent == null || t.parent.gameObject == null) {
            Debug.LogException(new Exception("Item parent is null."));
            return;
        }

        var wagon = t.parent.gameObject.GetComponent<TrainWagonCC>();
        if (wagon != null) {
            // A good taken from a wagon is first removed from that wagon's cargo.
            wagon.UnloadCargo();
        }

        goodBeingTransported = item;

        if (goodBeingTransported == null) {
            throw new NullReferenceException(nameof(goodBeingTransported));
        }

        goodBeingTransported.GetTile()?.ProcessPickup(goodBeingTransported, null, arrange);

        if (goodBeingTransported.transform != null) {
            // Sets the position half a unit below whatever parent the item has after the pickup.
            goodBeingTransported.transform.localPosition = Vector3.down * 0.5f;
        }
    }
    public void DropOff(Tile tileToDropOn, Vector3? _targetPosition = null) {
        if (tileToDropOn == null) {
            throw new NullReferenceException(nameof(tileToDropOn));
        }

        if (goodBeingTransported == null) {
            Debug.LogWarning("Null goodBeingTransported");
            return;
        }

        // A wagon on the drop tile takes precedence over a harbour whose ship tiles include it.
        var wagon = trainWagons.FirstOrDefault(w => TileManager.Get(w) == tileToDropOn);
        var ship = harbours.FirstOrDefault(h => h.GetShipTiles().Contains(tileToDropOn));

        if (wagon != null) {
            wagon.LoadCargo(goodBeingTransported);
        } else if (ship != null) {
            // When the harbour has no docked cargo ship, the good is dropped onto the tile itself
            // before it is cleared from the crane.
            if (ship.supplyingShip?.cargoShip != null) {
                // Positioning runs only when a target position is given and the good has meta. A
                // failure is logged and rethrown, which leaves the good on the crane.
                try {
                    if (goodBeingTransported != null
                        && goodBeingTransported.transform != null
                        && goodBeingTransported.HasMeta()
                        && _targetPosition != null
                    ) {
                        var targetPosition = (Vector3)_targetPosition;
                        // Counts tagged items within half a unit of the target in x and z, then
                        // lowers a positive count by one. For example, 3 nearby items give a
                        // stacking index of 2 for ManualStack.
                        var otherItems = tagRepo.Items.Where(
                                e => e != null
                                     && e.transform != null
                                     && Mathf.Abs(e.transform.position.x - targetPosition.x) < 0.5f
                                     && Mathf.Abs(e.transform.position.z - targetPosition.z) < 0.5f
                            )
                            .Count();
                        if (otherItems > 0) {
                            otherItems--;
                        }

                        if (!goodBeingTransported.HasMeta()) {
                            throw new Exception("What?");
                        }

                        var itemInfo = goodBeingTransported.GetObjectType().itemInfo;
                        if (goodBeingTransported.transform != null && itemInfo != null) {
                            goodBeingTransported.transform.position = targetPosition;
                            positionManager.ManualStack(goodBeingTransported, itemInfo, otherItems);
                            // Lifts the stacked good by 2/24 of a unit.
                            goodBeingTransported.transform.position += Vector3.up * 2f / 24f;
                        }
                    }
                } catch (Exception e) {
                    Debug.LogException(new Exception("Error setting position ", e));
                    throw;
                }

                goodBeingTransported.SetParent(ship.supplyingShip.cargoShip.gameObject);
                // With a docked cargo ship, the good is parented to the ship and reserved on it
                // instead of being dropped on the tile.
                ship.supplyingShip.cargoShip.Reserve(goodBeingTransported);
            } else {
                tileToDropOn.ProcessDrop(goodBeingTransported);
            }
        } else {
            tileToDropOn.ProcessDrop(goodBeingTransported);
        }

        // Reached on every drop path that does not throw, so the crane is empty afterwards.
        goodBeingTransported = null;
    }
    public void Move() {
        if (craneObject == null || frameObject == null) {
            return;
        }

        // The hook's target height is the remaining distance to the target divided by 1.5, so a
        // crane 3 units away aims for 2.
        hook.SetTargetHeightRelative((target - craneObject.SafePosition()).magnitude / 1.5f);
        hook.Update();
        if (currentVectorCurve != null) {
            currentVectorCurve.MoveOneFrameForward();
            if (craneObject.transform != null) {
                // The crane's world y is held at 0, and only x and z follow the curve.
                craneObject.transform.position =
                    new Vector3(
                        currentVectorCurve.GetCurrent().x,
                        0f,
                        currentVectorCurve.GetCurrent()
                            .z
                    );
                // Copies the crane's local x into the frame's x when horizontal, or into its z
                // otherwise, with y lowered by heightOffset.
                frameObject.transform.localPosition = horizontal
                    ? new Vector3(craneObject.transform.localPosition.x, -heightOffset, 0f)
                    : new Vector3(0f, -heightOffset, craneObject.transform.localPosition.x);
            }
        }

        // The good's rotation is animated only while something is carried and a rotation curve
        // exists.
        if (currentRotationCurve != null && goodBeingTransported != null) {
            currentRotationCurve.MoveOneFrameForward();
            if (goodBeingTransported.transform != null) {
                goodBeingTransported.transform.localRotation = Quaternion.Euler(0f, currentRotationCurve.GetCurrent(), 0f);
            }
        }
    }
    public void MoveToTarget(Vector3 targetPosition, float targetRotation) {
        target = targetPosition;
        // For example, a base of 1, 0.5 per unit and a distance of 4 give a travel time of 3,
        // which both the position and the rotation curves use.
        var travelTime = type.CraneTransportDurationBase + type.CraneTransportDurationPerDistance *
            (craneObject.SafePosition() - targetPosition).magnitude;
        currentVectorCurve = new InterpolatedVectorCurve(
            craneObject.SafePosition(),
            targetPosition,
            travelTime
        );
        // A target rotation of -1 means no rotation change. In that case, or when nothing is
        // carried, any earlier rotation curve is left in place.
        if (Math.Abs(targetRotation - -1f) > 0.01f
            && goodBeingTransported != null
            && goodBeingTransported.transform != null
        ) {
            currentRotationCurve = new InterpolatedFloatCurve(
                goodBeingTransported.transform.localRotation.eulerAngles.y,
                targetRotation,
                travelTime
            );
        }
    }
    public void Destroy() {
        objectDestroyer.Destroy(frameObject);
        objectDestroyer.Destroy(craneObject);
        objectDestroyer.Destroy(hookObject);

        // A carried good that is still active is dropped on its current tile rather than being
        // left on the removed crane.
        if (goodBeingTransported != null && goodBeingTransported.activeSelf) {
            var t = goodBeingTransported.GetTile();
            t?.ProcessDrop(goodBeingTransported);
        }
    }
}
