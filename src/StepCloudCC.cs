using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class StepCloudCC : WorldObjectController<StepCloudInfo> {
  [NotNull]
  SignalBus signalBus;

  ActorCC actor;

  public override void InjectFrom(InjectionFastPath injectionFastPath) {
    signalBus = injectionFastPath.signalBus;
  }

  void Start() {
    var ac = GetComponent<AnimationCC>();
    if (ac == null) throw new NullReferenceException(nameof(ac));
    // Clouds are tied to animation frames 0 to 3 reported by AnimationCC.
    ac.OnFrame.AddListener(OnFrame);
    // Without an ActorCC, Check never spawns a cloud.
    actor = GetComponent<ActorCC>();
  }

  void OnFrame(int frame) {
    if (frame == 0) Check(type.PositionFrame0);
    if (frame == 1) Check(type.PositionFrame1);
    if (frame == 2) Check(type.PositionFrame2);
    if (frame == 3) Check(type.PositionFrame3);
  }

  void Check(Vector3? position) {
    if (this != null && actor != null && position != null && transform != null) {

      if (type.OnlyWhenRunning && actor != null) {
        // With no active task, the running check is skipped and the cloud still appears.
        if (actor.workSystem.task?.activetask != null) {
          if (!(actor.workSystem.task.activetask is Actions.Goto) || actor.workSystem.task.activetask is Actions.Wander) {
            return;
          }
        }
      }
      // No cloud is spawned while the object is not on a tile.
      if (TileManager.Get(transform) == null) {
        return;
      }
      signalBus.Fire(
        new Signal.SmokeCloudEvent(transform.position + transform.rotation * position.Value,
                                   0, "MovementCloud"));
    }
  }
}
