/*
 * Moves one item between two conveyor stations as a state machine that the cart's Update advances
 * once per frame. The cart drives along the network path to the source, lowers, loads and lifts.
 * It then follows the path to the target, lowers, drops, lifts and finishes. Init resolves both
 * paths from the network manager and marks the job finished at once if the cart is off any
 * conveyor or either path is missing. Process only writes velocities and the cart applies them, so
 * each step takes several frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class OverheadConveyorCartJob
{
    [Inject] [NotNull] private OverheadConveyorNetworkManager networkManager;

    /// <summary>
    /// Node lists that FollowPath empties from the front as the cart reaches each node.
    /// </summary>
    private List<GraphNode<OverheadConveyorCC>> pathToPickup;
    private List<GraphNode<OverheadConveyorCC>> pathToTarget;

    public GameObject item;
    public OverheadConveyorCC source, target;
    public OverheadConveyorCartCC cart;

    public State state;

    public OverheadConveyorCartJob([NotNull] OverheadConveyorNetworkManager networkManager)
    {
        this.networkManager = networkManager;
    }

    /// <summary>
    /// Parameterless form that fills networkManager through injection instead.
    /// </summary>
    public OverheadConveyorCartJob()
    {
        this.Inject();
    }

    public void Init([NotNull] GameObject __item, [NotNull] OverheadConveyorCC __source,
        [NotNull] OverheadConveyorCC __target, [NotNull] OverheadConveyorCartCC __cart)
    {
        if (__item == null) throw new ArgumentNullException(nameof(__item));
        if (__source == null) throw new ArgumentNullException(nameof(__source));
        if (__target == null) throw new ArgumentNullException(nameof(__target));
        if (__cart == null) throw new ArgumentNullException(nameof(__cart));
        item = __item;
        source = __source;
        target = __target;
        cart = __cart;
        var cartConveyor = cart.Conveyor;
        // A cart on no conveyor tile has no start node for a path, so the job ends at once.
        if (cartConveyor == null)
        {
            state = State.FINISHED;
            return;
        }

        pathToPickup = networkManager.GetPath(cartConveyor, source)?.ToList();
        pathToTarget = networkManager.GetPath(source, target)?.ToList();
        // A missing path for either leg marks the job finished.
        if (pathToPickup == null || pathToTarget == null) state = State.FINISHED;
    }

    public enum State
    {
        GOTO_PICKUP,
        PICKUP,
        LIFT,
        GOTO_DELIVERY,
        DROP,
        LIFT_BACK,
        FINISHED
    }


    /// <summary>
    /// Advances at most one state per call. The ref parameters receive the horizontal velocity and,
    /// in the lowering and lifting states, the vertical velocity.
    /// </summary>
    public void Process(ref Vector3 targetVelocity, ref float targetHeight)
    {
        var cart = this.cart;
        var target = this.target;
        // Every field a full Init sets must be present before any state runs.
        if (cart == null || target == null || pathToPickup == null || source == null || pathToTarget == null)
            throw new Exception("Invalid state for Cartjob");

        switch (state)
        {
            case State.GOTO_PICKUP:
                if (FollowPath(pathToPickup, ref targetVelocity)) state = State.PICKUP;
                break;

            case State.PICKUP:
                GotoPosition(source, ref targetVelocity);
                // The cart keeps homing on the source while lowering, and the item is loaded once
                // the hook is within 0.1 of HeightLowered.
                if (GotoHeight(cart.type.HeightLowered, out targetHeight))
                {
                    cart.Load(item);
                    state = State.LIFT;
                }

                break;

            case State.LIFT:
                GotoPosition(source, ref targetVelocity);
                if (GotoHeight(cart.type.HeightElevated, out targetHeight)) state = State.GOTO_DELIVERY;
                break;

            case State.GOTO_DELIVERY:
                if (FollowPath(pathToTarget, ref targetVelocity)) state = State.DROP;
                break;

            case State.DROP:
                GotoPosition(target, ref targetVelocity);
                if (GotoHeight(cart.type.HeightLowered, out targetHeight))
                {
                    // The item goes onto the target conveyor's tile, and DropOff frees the cart's
                    // reservation.
                    cart.DropOff(target.tile);
                    state = State.LIFT_BACK;
                }

                break;

            case State.LIFT_BACK:
                GotoPosition(target, ref targetVelocity);
                if (GotoHeight(cart.type.HeightElevated, out targetHeight)) state = State.FINISHED;
                break;
        }
    }

    /// <summary>
    /// Moves at VerticalSpeed toward h and reports arrival within 0.1. When the remaining gap is
    /// less than one frame's movement, the speed is set to cover the gap in one frame; for example,
    /// with a gap of 0.05 and a frame of 0.02 s, that gives 2.5.
    /// </summary>
    private bool GotoHeight(float h, out float verticalVelocity)
    {
        if (cart == null) throw new NullReferenceException("cart");
        var delta = h - cart.height;
        verticalVelocity = Mathf.Sign(delta) * cart.type.VerticalSpeed;
        if (Mathf.Abs(delta) < Mathf.Abs(verticalVelocity * Time.deltaTime))
            verticalVelocity = delta / Time.deltaTime;
        return Mathf.Abs(cart.height - h) < 0.1f;
    }

    /// <summary>
    /// Heads straight at the target at Speed. When less than one frame's travel is left, the
    /// velocity is cut to land exactly on the target: with Speed 1, a frame of 0.02 s and 0.01
    /// left, the velocity becomes 0.5.
    /// </summary>
    private void GotoPosition([NotNull] Component __target, ref Vector3 velocity)
    {
        if (cart == null) throw new NullReferenceException("cart");
        var distVec = __target.SafePosition() - cart.SafePosition();
        velocity = distVec.normalized * cart.type.Speed;
        if (distVec.sqrMagnitude < velocity.sqrMagnitude * Time.deltaTime * Time.deltaTime)
            velocity = distVec / Time.deltaTime;
    }

    /// <summary>
    /// Steers toward the first remaining node and removes it once its Dist2 to the cart is under
    /// 0.01. It returns true only when the list is already empty, so that takes one more call after
    /// the last node is reached.
    /// </summary>
    private bool FollowPath([NotNull] IList<GraphNode<OverheadConveyorCC>> path, ref Vector3 targetVelocity)
    {
        if (path.Any())
        {
            var occc = (OverheadConveyorCC) path[0].NN("occc");
            GotoPosition(occc, ref targetVelocity);
            if (cart != null && occc.Dist2(cart) < 0.01f) path.RemoveAt(0);
            return false;
        }

        return true;
    }
}
