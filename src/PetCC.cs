using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class PetCC : MonoBehaviour {
  public float speed = 0.5f;

  [CanBeNull]
  public ActorCC owner;

  [NotNull]
  AnimationCC animationController;

  [Inject, NotNull, ItemNotNull]
  List<ActorCC> actors;

  [Inject]
  void Init([NotNull] EverySecondManager everySecond, [NotNull] EveryFifthSecondManager everyFifthSecond) {
    if (this == null || transform == null) throw new NullReferenceException(nameof(transform));
    // Pets are drawn at 0.6 of normal size with a doubled animation speed.
    transform.localScale = Vector3.one * 0.6f;
    var temp = GetComponent<AnimationCC>();
    if (temp == null) throw new NullReferenceException(nameof(temp));
    animationController = temp;
    animationController.speedFactor = 2f;
    // An owner is picked right away so UpdateTarget has one before the fifth-second timer first
    // fires.
    ChangeOwner();
    everySecond.Register(UpdateTarget, gameObject, "Pet.UpdateTarget");
    everyFifthSecond.Register(ChangeOwner, gameObject, "Pet.ChangeOwner");
  }

  void ChangeOwner() {
    // A random player-faction actor on each tick; null when there is none.
    owner = actors.Where(a => a.faction == Faction.Player).RandomOrDefault();
  }

  void UpdateTarget() {
    if (owner != null) {
      var t = owner.transform;
      if (t != null) {
        if (transform != null) {
          // Squared distance below 1 means within one unit, so the pet idles. Only the animation
          // is set here, not movement.
          if ((t.position - transform.position).sqrMagnitude < 1) {
            animationController.SetAnimation("Idle");
            return;
          }
        }
        animationController.SetAnimation("Walk");
      }
    }
  }
}
