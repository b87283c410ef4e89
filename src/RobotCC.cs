using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class RobotCC : WorldObjectController<RobotInfo> {

  [NonSerialized]
  public ERobotMode mode;

  [NotNull]
  SignalBus signalBus;

  [CheckInjection, NotNull, NonSerialized]
  ActorCC actor;

  bool inited;

  public override void InjectFrom(InjectionFastPath injectionFastPath) {
    signalBus = injectionFastPath.signalBus;
  }

  void Start() {
    actor = gameObject.GetComponentNotNull<ActorCC>();
    InjectionChecker.CheckInjection(this);
    // If ApplyMode has already run, the default NORMAL is not applied over that mode.
    if (!inited) ApplyMode(ERobotMode.NORMAL);
  }

  public void ApplyMode(ERobotMode __mode) {
    inited = true;
    mode = __mode;
    // OVERCLOCKED gives 1.5 times speed for double need drain; OFF stops both movement and need
    // drain.
    switch (mode) {
      case ERobotMode.OFF:
        actor.speedFactor = 0;
        actor.needFactor = 0;
        break;
      case ERobotMode.ECO:
        actor.speedFactor = 0.6f;
        actor.needFactor = 0.5f;
        break;
      case ERobotMode.NORMAL:
        actor.speedFactor = 1f;
        actor.needFactor = 1f;
        break;
      case ERobotMode.OVERCLOCKED:
        actor.speedFactor = 1.5f;
        actor.needFactor = 2f;
        break;
    }
    signalBus.Fire<Signal.RobotModeChanged>();
  }

  public void Cycle() {
    // Wraps after the last value, assuming the enum values run 0 to n-1. With four modes, 3
    // becomes 0.
    int next = (((int)mode) + 1) % Enum.GetValues(typeof(ERobotMode)).Length;
    ApplyMode((ERobotMode)next);
  }

  /// <summary>
  /// mode is NonSerialized, so it is saved through this int.
  /// </summary>
  public int _mode;

  public override void OnBeforeSerialize() {
    base.OnBeforeSerialize();
    _mode = (int)mode;
  }

  public override void OnDelayedDeserialize() {
    base.OnDelayedDeserialize();
    // ApplyMode writes to the actor, so the actor is fetched first.
    actor = gameObject.GetComponentNotNull<ActorCC>();
    InjectionChecker.CheckInjection(this);
    ApplyMode((ERobotMode)_mode);
  }
}
