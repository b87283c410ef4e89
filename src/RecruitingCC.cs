using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class RecruitingCC : BuildingCC<RecruitingInfo> {

  [NotNull]
  private readonly List<ActorCC> actorsToRecruit = new List<ActorCC>();

  [NotNull]
  EverySecondManager everySecond;

  [NotNull]
  RecruitmentService recruitmentService;

  [CanBeNull, InjectOptional]
  SelectionController selectionController;

  [CanBeNull, InjectOptional]
  AssistedModeDaemon assistedModeDaemon;

  bool done;

  [NotNull, ItemNotNull]
  public IEnumerable<ActorCC> ValidActorsToRecruit {
    get {
      // Null and dead actors are left out; only these are written to the save.
      return actorsToRecruit.Where(e => e != null && e.Real()?.dead == false);
    }
  }

  [SerializeField]
  List<string> _actorsToRecruit;

  public override void InjectFrom(InjectionFastPath injectionFastPath) {
    base.InjectFrom(injectionFastPath);
    everySecond = injectionFastPath.everySecondManager;
    recruitmentService = injectionFastPath.recruitmentService;
    selectionController = injectionFastPath.selectionController;
    assistedModeDaemon = injectionFastPath.assistedModeDaemon;
  }

  public bool RequirementsMet() {
    var tile = this.GetTile();
    // A flag that is not on any tile counts as having its requirements met.
    return tile == null || tile.faction == Faction.Player;
  }

  void Start() {
    everySecond.Register(Check, gameObject, nameof(RecruitingCC));
  }

  void Check() {
    if (RequirementsMet()) ExecuteRecruitment();
  }

  public void InitLists([NotNull] List<ActorCC> __actorsToRecruit) {
    if (__actorsToRecruit == null) throw new ArgumentNullException(nameof(__actorsToRecruit));

    // Appends rather than replaces, so repeated calls accumulate and keep duplicates.
    actorsToRecruit.AddRange(__actorsToRecruit);
  }

  public void ExecuteRecruitment() {
    // done stops a second recruitment, from either the per-second check or a direct call, while
    // the object is still being destroyed.
    if (!done && RequirementsMet() && this != null && gameObject != null) {
      Debug.Log($"actorsToRecruit.Count = {actorsToRecruit.Count}");
      // The full list is passed; the service skips null and dead entries.
      recruitmentService.Recruit(actorsToRecruit, gameObject);
      objectDestroyer.Destroy(gameObject);
      selectionController?.ClearSelection();
      signalBus.Fire<Signal.TamingStateChanged>();
      done = true;
      if (assistedModeDaemon != null) assistedModeDaemon.ForceCheck(true, actorsToRecruit);
    }
  }

  public override void OnBeforeSerialize() {
    base.OnBeforeSerialize();
    SerializationUtil.MonoBehaviourListToString(ValidActorsToRecruit.NotNull(), ref _actorsToRecruit);
  }

  /// <summary>
  /// Actors are restored from the saved list, which holds only those alive at save time.
  /// </summary>
  public override void OnDelayedDeserialize() {
    SerializationUtil.StringToMonoBehaviourList(_actorsToRecruit, actorsToRecruit);
  }
}
